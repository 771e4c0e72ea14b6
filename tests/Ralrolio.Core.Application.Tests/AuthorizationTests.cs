/*
 * Checks the fixture's AuthorizationManager against users logged in through the
 * AuthenticationProvider. It covers permissions granted by a role within an ambit, admins and the
 * super-administrator being allowed everything, a service's own write permission, and company
 * lists filtered by AccesoEmpresas. Each test logs in first, because the manager reads the current
 * user.
 */
using System.Collections.Generic;
using Ralrolio.Core.Application.Authorization;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Domain.Exceptions;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class AuthorizationTests : CallerFixture
    {
        /// <summary>
        /// Never saved; the permissions need only its Id 1 for the ambit comparisons below.
        /// </summary>
        private readonly Empresa madrid = new Empresa { Id = 1 };

        /// <summary>
        /// Works only for users that were added with the password "secreto".
        /// </summary>
        private void LogIn(Usuario user)
        {
            Authentication.AuthenticateUser(user.UserName, "secreto");
        }

        [Fact]
        public void A_role_grants_its_permissions_within_their_ambit()
        {
            var role = new Rol { Name = "Nominas" };
            role.Permissions.Add(Permit("Nominas", madrid));
            LogIn(AddUser("ana", "secreto", role));

            Assert.True(Authorization.HasPermission("Nominas"));
            Assert.False(Authorization.HasPermission("Ventas"));
            // The ambit is matched by Id: a new EmpresaDto with Id 1 counts as madrid, and Id 2
            // does not.
            Assert.True(Authorization.HasPermission<RolDto, PermisoDto, EmpresaDto>("Nominas", new EmpresaDto { Id = 1 }));
            Assert.False(Authorization.HasPermission<RolDto, PermisoDto, EmpresaDto>("Nominas", new EmpresaDto { Id = 2 }));
        }

        [Fact]
        public void Admins_and_the_super_administrator_may_do_all_and_nobody_nothing()
        {
            // Before any login, nobody holds a permission.
            Assert.False(Authorization.HasPermission("Nominas"));

            LogIn(AddUser("eva", "secreto"));
            Assert.False(Authorization.HasPermission("Nominas"));

            // AddUser has already saved the user, so an IsAdmin set afterwards needs a second
            // SaveOrUpdate before the login loads it.
            var admin = AddUser("ana", "secreto");
            admin.IsAdmin = true;
            Repository.SaveOrUpdate(admin);
            LogIn(admin);
            Assert.True(Authorization.HasPermission("Nominas"));

            Authentication.AuthenticateUser(SuperAdmin.Login, "r00t");
            Assert.True(Authorization.HasPermission("Nominas"));
        }

        [Fact]
        public void A_service_refuses_saving_and_deleting_without_its_permission()
        {
            LogIn(AddUser("ana", "secreto"));
            // The probe demands RegistrarActividad for writes, which ana lacks.
            var service = new ActivityServiceProbe(Repository, Authorization, "RegistrarActividad");

            var save = Assert.Throws<UnauthorizedException>(() => service.SaveOrUpdate(new UserActivityDto { User = "ana", ViewName = "Nominas" }));
            // The refusal message names both the missing permission and the refused operation.
            Assert.Contains("RegistrarActividad", save.Message);
            Assert.Contains("SaveOrUpdate", save.Message);

            // Delete is refused before the BeforeDelete hook runs, so the probe records no id.
            var delete = Assert.Throws<UnauthorizedException>(() => service.Delete(1));
            Assert.Contains("Delete", delete.Message);
            Assert.Empty(service.BeforeDeleted);
        }

        [Fact]
        public void Companies_without_access_follow_the_AccesoEmpresas_permission()
        {
            var companies = new List<int> { 1, 2 };
            var nifs = new Dictionary<int, string> { { 1, "A11111111" }, { 2, "B22222222" } };

            LogIn(AddUser("eva", "secreto"));
            // Without AccesoEmpresas, every company is without access, whether asked by id or by
            // the dictionary's NIF/CIF values.
            Assert.Equal(companies, Authorization.EmpresasWithoutAccess(companies));
            Assert.Equal(nifs.Values, Authorization.EmpresasWithoutAccessByNifCif(nifs));

            LogIn(AddUser("ana", "secreto", null, Permit("AccesoEmpresas", madrid)));
            // AccesoEmpresas in madrid (Id 1) leaves only company 2 and its value B22222222.
            Assert.Equal(new[] { 2 }, Authorization.EmpresasWithoutAccess(companies));
            Assert.Equal(new[] { "B22222222" }, Authorization.EmpresasWithoutAccessByNifCif(nifs));

            var admin = AddUser("noa", "secreto");
            admin.IsAdmin = true;
            Repository.SaveOrUpdate(admin);
            LogIn(admin);
            // An admin has access to all companies, so both lists come back empty.
            Assert.Empty(Authorization.EmpresasWithoutAccess(companies));
            Assert.Empty(Authorization.EmpresasWithoutAccessByNifCif(nifs));
        }

        [Fact]
        public void Reads_keyed_by_id_type_are_allowed()
        {
            Assert.True(new AuthorizationManagerWithTypeId<int>(Repository).CanRead<UserActivity>(madrid));
        }
    }
}
