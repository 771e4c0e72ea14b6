/*
 * Declares authentication contracts: a non-generic base that reports the current user's id and
 * name, a generic provider that authenticates by login and password and returns user DTOs, and a
 * separate super-admin contract that returns user entities.
 */
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;

namespace Ralrolio.Core.Application.Authentication
{
    public interface IAuthenticationProvider
    {
        [NotScoped]
        int GetCurrentUserId();

        [NotScoped]
        string GetCurrentUserName();

    }

    /// <summary>
    /// The constraints mirror entities in DTOs: TUserDto is built from TRoleDto, TPermissionDto and
    /// TAmbitDto just as TUser is built from TRole, TPermission and TAmbit.
    /// </summary>
    public interface IAuthenticationProvider<TUser, TAmbit, TUserDto, TAmbitDto, TPermission, TPermissionDto, TRole, TRoleDto> : IDbContextScoped, IAuthenticationProvider
        where TUser : User<TRole, TPermission, TAmbit>
        where TAmbit : Entity
        where TUserDto : UserDto<TRoleDto, TPermissionDto, TAmbitDto>
        where TAmbitDto : BaseDto
        where TPermission : Permission<TAmbit>
        where TPermissionDto : PermissionDto<TAmbitDto>
        where TRole : UserRole<TPermission, TAmbit>
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto>
    {
        /// <summary>
        /// setUserIntoPrincipal defaults to true, so a caller that only checks credentials must
        /// pass false.
        /// </summary>
        TUserDto AuthenticateUser(string login, string password, bool setUserIntoPrincipal = true);

        [NotScoped]
        TUserDto GetCurrentUser();

        [NotScoped]
        bool CurrentUserIsSuperAdmin();

        [NotScoped]
        bool IsSuperAdmin(string login, string password);

        void RefreshCurrentUserIntoIdentity();
    }

    public interface ISuperAdminProvider<TUser, TRole, TPermission, TAmbit>
        where TUser : User<TRole, TPermission, TAmbit>
        where TRole : UserRole<TPermission, TAmbit>
        where TPermission : Permission<TAmbit>
        where TAmbit : Entity
    {
        bool IsSuperAdmin(string login, string password);
        TUser AuthenticateUser(string login, string password);
    }

}
