/*
 * Declares authorization contracts: a user shape holding one role DTO, and a manager that answers
 * permission checks, with or without an ambit, and reduces lists of companies to those without
 * access.
 */
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using System.Collections.Generic;


namespace Ralrolio.Core.Application.Authorization.Interfaces
{
    public interface IAuthorizatedUser<TRoleDto, TPermissionDto, TAmbit>
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbit>
        where TPermissionDto : PermissionDto<TAmbit>
        where TAmbit : BaseDto
    {
        TRoleDto Role { get; set; }
    }

    public interface IAuthorizationManager : IDbContextScoped
    {

        [ReadOnlyScoped]
        bool HasPermission(string permission);

        [ReadOnlyScoped]
        bool HasPermission<TRole, TPermission, TAmbitDto>(string permission, TAmbitDto ambit)
            where TRole : UserRoleDto<TPermission, TAmbitDto>
            where TPermission : PermissionDto<TAmbitDto>
            where TAmbitDto : BaseDto;

        [ReadOnlyScoped]
        IList<int> EmpresasWithoutAccess(IList<int> empresasId);

        /// <summary>
        /// Takes int keys with string values and returns strings, so results come back in the
        /// values' type rather than as ids.
        /// </summary>
        [ReadOnlyScoped]
        IList<string> EmpresasWithoutAccessByNifCif(Dictionary<int, string> empresasNifCif);

    }
}
