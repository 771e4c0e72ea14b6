/*
 * Answers permission questions about the user stored in the current thread's Principal, read anew
 * through the static CurrentUser property on each access. An admin or super-admin is allowed
 * everywhere, a missing user is allowed nowhere, and anyone else is checked through the user or
 * its role DTO. The company-list methods return the entries the user cannot reach, and both
 * HasPermission overloads go through one private check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Application.Dto.Base;

using Ralrolio.Core.Application.Authorization.Interfaces;
namespace Ralrolio.Core.Application.Authorization
{
    public class AuthorizationManager<TUser, TRole, TPermission, TAmbit, TAmbitDto, TPermissionDto, TRoleDto, TUserDto> : IAuthorizationManager
        where TUser : User<TRole, TPermission, TAmbit>
        where TRole : UserRole<TPermission, TAmbit>
        where TPermission : Permission<TAmbit>
        where TAmbit : Entity
        where TAmbitDto : BaseDto
        where TPermissionDto : PermissionDto<TAmbitDto>
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto>
        where TUserDto: UserDto<TRoleDto, TPermissionDto, TAmbitDto>
    {
        public AuthorizationManager(IRepositoryFactory repositoryFactory,
            ISuperAdminProvider<TUser, TRole, TPermission, TAmbit> superAdminProvider)
        {
            RepositoryFactory = repositoryFactory;
            SuperAdminProvider = superAdminProvider;
        }

        private IRepositoryFactory RepositoryFactory
        {
            get;
            set;
        }

        private ISuperAdminProvider<TUser, TRole, TPermission, TAmbit>
            SuperAdminProvider
        {
            get;
            set;
        }


        /// <summary>
        /// Returns the ids the user may not access. An admin or super-admin gets an empty list.
        /// With no user, or a user without permissions, the caller's own list comes back unchanged.
        /// Otherwise each id for which IsAllowedTo is false is kept, in input order, so for ids 1,
        /// 2, 3 with only 2 allowed the result is 1, 3.
        /// </summary>
        public IList<int> EmpresasWithoutAccess(IList<int> empresasId)
        {
            IList<int> inaccesibles = new List<int>();

            if (CurrentUser != null && (CurrentUser.IsAdmin || SuperAdminProvider.IsSuperAdmin(CurrentUser.UserName, CurrentUser.HashedPassword))) return inaccesibles;
            if (CurrentUser == null || (CurrentUser != null && !CurrentUser.HasPermissions())) return empresasId;

            foreach (var empresaId in empresasId)
            {
                var permiso = CurrentUser.IsAllowedTo(empresaId);
                if (!permiso) inaccesibles.Add(empresaId);
            }

            return inaccesibles;
        }

        /// <summary>
        /// Follows the same rules as EmpresasWithoutAccess, but the dictionary keys are the company
        /// ids checked with IsAllowedTo. The result holds the dictionary values of the inaccessible
        /// keys, not the keys.
        /// </summary>
        public IList<string> EmpresasWithoutAccessByNifCif(Dictionary<int, string> empresasNifCif)
        {
            IList<string> inaccesibles = new List<string>();

            if (CurrentUser != null && (CurrentUser.IsAdmin || SuperAdminProvider.IsSuperAdmin(CurrentUser.UserName, CurrentUser.HashedPassword))) return inaccesibles;
            if (CurrentUser == null || (CurrentUser != null && !CurrentUser.HasPermissions())) return empresasNifCif.Select(x => x.Value).ToList();

            foreach (var empresaId in empresasNifCif.Keys.ToList())
            {
                var permiso = CurrentUser.IsAllowedTo(empresaId);
                if (!permiso)
                {
                    var nifCif = empresasNifCif[empresaId];
                    inaccesibles.Add(nifCif);
                }
            }

            return inaccesibles;
        }
    

	    public bool HasPermission(string permission)
	    {
            return InternalHasPermission<TRoleDto, TPermissionDto, TAmbitDto>(permission, default(TAmbitDto));
	    }

        public bool HasPermission<T0, T1, T2>(string permission, T2 ambit)
            where T0 : UserRoleDto<T1, T2>
            where T1 : PermissionDto<T2>
            where T2 : BaseDto

        {
            return InternalHasPermission<T0, T1, T2>(permission, ambit);
        }

        /// <summary>
        /// The order of steps matters. A null user is denied before the admin checks read its
        /// fields, and a user without a role is denied before the role lookup. The ambit is cast
        /// through object to TAmbitDto, so its runtime type must be TAmbitDto or derived from it,
        /// or InvalidCastException is thrown; a null ambit passes the cast.
        /// </summary>
        private bool InternalHasPermission<T0, T1, T2>(string permission, T2 ambit)
            where T0 : UserRoleDto<T1, T2>
            where T1 : PermissionDto<T2>
            where T2 : BaseDto
        {
            if (CurrentUser == null) return false;

            if (CurrentUser.IsAdmin || SuperAdminProvider.IsSuperAdmin(CurrentUser.UserName, CurrentUser.HashedPassword)) return true;

            if (CurrentUser.Role == null) return false;

            return CurrentUser.Role.IsAllowedTo(permission, (TAmbitDto)(object)ambit);
        }

        private static UserDto<TRoleDto, TPermissionDto, TAmbitDto> CurrentUser
        {
            get
            {
                // Principal returns an AnonymousIdentity with a null User when no identity was
                // set, so an unauthenticated thread yields null here. A principal of any other
                // type throws instead.
                Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto> authenticatedPrincipal = Thread.CurrentPrincipal as Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto>;
                if (authenticatedPrincipal == null) throw new ArgumentException("CurrentPrincipal is not of type Principal");

                return authenticatedPrincipal.Identity.User;
            }
        }
    }
}
