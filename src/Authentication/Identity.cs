/*
 * Carries the authenticated user DTO as an IIdentity. The identity counts as authenticated exactly
 * when User is set, and its Name is that user's ToString(). The empty subclass is the placeholder
 * identity that Principal hands out before any user has been assigned.
 */
using Ralrolio.Core.Application.Dto.Security;
using System.Security.Principal;
using Ralrolio.Core.Application.Dto.Base;

namespace Ralrolio.Core.Application.Authentication
{
	/// <summary>
	/// This is the class used to identify the user.
	/// </summary>
    public class Identity<TRoleDto, TPermissionDto, TAmbitDto> : IIdentity
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto> 
        where TPermissionDto: PermissionDto<TAmbitDto>
        where TAmbitDto : BaseDto
    {

        /// <summary>
        /// Leaves User null, so IsAuthenticated is false and Name is an empty string.
        /// </summary>
        public Identity()
        {}

        public Identity(UserDto<TRoleDto, TPermissionDto, TAmbitDto> user)
        {
            User = user;
        }

        public UserDto<TRoleDto, TPermissionDto, TAmbitDto> User { get; set; }


        public string AuthenticationType
        {
            get { return ("Custom authentication"); }
        }

        public bool IsAuthenticated
        {
            get { return User != null; }
        }

        public string Name
        {
            get { return (User == null) ? string.Empty : User.ToString(); }
        }

    }

    public class AnonymousIdentity<TRoleDto, TPermissionDto, TAmbitDto> : Identity<TRoleDto, TPermissionDto, TAmbitDto> 
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto>
        where TPermissionDto : PermissionDto<TAmbitDto>
        where TAmbitDto : BaseDto
    {
    
    }

}
