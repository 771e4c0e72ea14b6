using System.Security.Principal;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Application.Dto.Base;

namespace Ralrolio.Core.Application.Authentication
{
	/// <summary>
	/// Implements the <see cref="IPrincipal"/> interface.
    /// 
    /// Utilizado para guardar la información del objeto que actualmente está emitiendo las peticiones en el Thread actual.
	/// </summary>
	public class Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto>: IPrincipal
        where TPermission : Permission<TAmbit>
			where TAmbit : Entity
        where TPermissionDto : PermissionDto<TAmbitDto>
        where TAmbitDto : BaseDto
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto>
	{
		Identity<TRoleDto, TPermissionDto, TAmbitDto> identity;

        public Identity<TRoleDto, TPermissionDto, TAmbitDto> Identity
        {
            get
            {
                // A fresh AnonymousIdentity is returned on each read while none is set, so callers
                // never get null from Identity.
                if (identity == null)
                {
                    return new AnonymousIdentity<TRoleDto, TPermissionDto, TAmbitDto>();
                }
                else
                {
                    return identity;
                }
            }
            set { identity = value; }
        }

		/// <summary>
		/// Roles are matched by Name only; an anonymous identity (null User) is in no role.
		/// </summary>
		public bool IsInRole(UserRole<TPermission, TAmbit> role)
		{
		    var roleDto = this.Identity.User?.Role;
			return roleDto != null && roleDto.Name == role.Name;
		}

		IIdentity IPrincipal.Identity
		{
			get { return Identity; }
		}

	    public bool IsInRole(string role)
	    {
	        var roleDto = Identity.User?.Role;
	        return roleDto != null && roleDto.Name == role;
	    }
	}
}
