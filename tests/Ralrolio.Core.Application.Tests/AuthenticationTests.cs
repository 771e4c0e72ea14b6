/*
 * Exercises the fixture's AuthenticationProvider over the in-memory repository. A successful login
 * loads the user with its role and permissions, makes it the current user and authenticates
 * Thread.CurrentPrincipal. A refusal leaves the fixture's empty principal as it was. The
 * super-administrator provider is asked before stored users, and the current user is a loaded copy
 * that changes only when refreshed.
 */
using System;
using System.Linq;
using System.Threading;
using Ralrolio.Core.Application.Authentication;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class AuthenticationTests : CallerFixture
    {
        [Fact]
        public void A_user_logs_in_with_role_and_permissions_and_becomes_the_current_user()
        {
            var madrid = new Empresa { Id = 1 };
            var role = new Rol { Name = "Nominas" };
            role.Permissions.Add(Permit("Nominas", madrid));
            // The user gets Nominas through its role and AccesoEmpresas in madrid (Id 1) directly,
            // so both paths can be checked below.
            var stored = AddUser("ana", "secreto", role, Permit("AccesoEmpresas", madrid));

            var user = Authentication.AuthenticateUser("ana", "secreto");

            Assert.Equal("Nominas", user.Role.Permissions.Single().Identifier);
            Assert.Equal(1, user.Permissions.Single().Ambit.Id);
            // The same object, not just an equal one: the provider keeps the instance it returned.
            Assert.Same(user, Authentication.GetCurrentUser());
            Assert.Equal(stored.Id, Authentication.GetCurrentUserId());
            Assert.Equal("ana", Authentication.GetCurrentUserName());
            Assert.True(Thread.CurrentPrincipal.Identity.IsAuthenticated);
            Assert.True(Thread.CurrentPrincipal.IsInRole("Nominas"));
            Assert.False(Authentication.CurrentUserIsSuperAdmin());
        }

        [Fact]
        public void Wrong_password_unknown_login_and_no_login_are_refused()
        {
            AddUser("ana", "secreto");

            // The wrong password and the unknown login must give one message, so a refusal does
            // not tell which of the two failed.
            var wrong = Assert.Throws<UnauthorizedAccessException>(() => Authentication.AuthenticateUser("ana", "otro"));
            var unknown = Assert.Throws<UnauthorizedAccessException>(() => Authentication.AuthenticateUser("eva", "secreto"));
            Assert.Equal(wrong.Message, unknown.Message);
            Assert.Throws<UnauthorizedAccessException>(() => Authentication.AuthenticateUser(null, "secreto"));
            // The principal set in the fixture constructor is still unauthenticated after the
            // three refusals.
            Assert.False(Thread.CurrentPrincipal.Identity.IsAuthenticated);
            Assert.False(Thread.CurrentPrincipal.IsInRole("Nominas"));
            Assert.False(((Principal<Permiso, Empresa, PermisoDto, EmpresaDto, RolDto>)Thread.CurrentPrincipal).IsInRole(new Rol { Name = "Nominas" }));
        }

        [Fact]
        public void The_super_administrator_is_authenticated_before_the_repository()
        {
            // A stored user has the super-administrator's login and another password, yet logging
            // in with "r00t" succeeds, so SuperAdmin answers first. SuperAdmin compares against
            // Hash, so the provider must hash "r00t" with the login before asking it.
            AddUser(SuperAdmin.Login, "otra");

            var user = Authentication.AuthenticateUser(SuperAdmin.Login, "r00t");

            Assert.Equal(SuperAdmin.Hash, user.HashedPassword);
            Assert.True(Authentication.IsSuperAdmin(SuperAdmin.Login, "r00t"));
            Assert.True(Authentication.CurrentUserIsSuperAdmin());
        }

        [Fact]
        public void Refreshing_picks_up_a_change_saved_in_the_repository()
        {
            var stored = AddUser("ana", "secreto");
            Authentication.AuthenticateUser("ana", "secreto");

            // The repository keeps a copy, so this flag reaches the current user only after the
            // save and a refresh; the next assert shows the cached user is untouched.
            stored.IsAdmin = true;
            Repository.SaveOrUpdate(stored);
            Assert.False(Authentication.GetCurrentUser().IsAdmin);

            Authentication.RefreshCurrentUserIntoIdentity();
            Assert.True(Authentication.GetCurrentUser().IsAdmin);
        }
    }
}
