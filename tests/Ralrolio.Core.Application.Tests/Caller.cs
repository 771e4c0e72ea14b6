/*
 * Gives each test its own in-memory repository, an unauthenticated Principal on the current
 * thread, and an AuthenticationProvider and AuthorizationManager over that repository and
 * SuperAdmin. The repository and the manager are both registered in the static Unity container, so
 * services resolved there read this test's data; the next fixture's registration replaces them.
 * AddUser and Permit build the users and permissions the tests log in with.
 */
using System.Threading;
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Application.Authorization;
using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Utils;
using Ralrolio.Stubs;
using Unity;

namespace Ralrolio.Core.Application.Tests
{
    // The caller's part: the concrete security types an application declares over the library's
    // generic ones, its super-administrator, the thread's Principal and the repository registration.
    public class Empresa : Entity { public string Nombre { get; set; } }
    [MapFrom(typeof(Empresa))] public class EmpresaDto : BaseDto { public string Nombre { get; set; } }
    public class Permiso : Permission<Empresa> { }
    [MapFrom(typeof(Permiso))] public class PermisoDto : PermissionDto<EmpresaDto> { }
    public class Rol : UserRole<Permiso, Empresa> { }
    [MapFrom(typeof(Rol))] public class RolDto : UserRoleDto<PermisoDto, EmpresaDto> { }
    public class Usuario : User<Rol, Permiso, Empresa> { }
    [MapFrom(typeof(Usuario))] public class UsuarioDto : UserDto<RolDto, PermisoDto, EmpresaDto> { }

    public class SuperAdmin : ISuperAdminProvider<Usuario, Rol, Permiso, Empresa>
    {
        public const string Login = "root";
        /// <summary>
        /// Hashed the same way AddUser hashes stored passwords: plain password first, login second.
        /// </summary>
        public static readonly string Hash = AuthenticationUtils.CalculateHash("r00t", Login);

        public bool IsSuperAdmin(string login, string password)
        {
            // The password is compared with Hash, so a caller must pass the hashed form, not
            // "r00t" itself.
            return login == Login && password == Hash;
        }

        public Usuario AuthenticateUser(string login, string password)
        {
            // A new Usuario on each success, never saved in the repository; any other login or
            // password gives null.
            return IsSuperAdmin(login, password) ? new Usuario { UserName = Login, HashedPassword = Hash } : null;
        }
    }

    public abstract class CallerFixture
    {
        protected readonly InMemoryRepositoryFactory Repository = new InMemoryRepositoryFactory();
        protected readonly AuthenticationProvider<Usuario, Empresa, UsuarioDto, EmpresaDto, Permiso, PermisoDto, Rol, RolDto> Authentication;
        protected readonly IAuthorizationManager Authorization;

        protected CallerFixture()
        {
            // The tests expect this principal to stay unauthenticated until AuthenticateUser
            // succeeds.
            Thread.CurrentPrincipal = new Principal<Permiso, Empresa, PermisoDto, EmpresaDto, RolDto>();
            Authentication = new AuthenticationProvider<Usuario, Empresa, UsuarioDto, EmpresaDto, Permiso, PermisoDto, Rol, RolDto>(Repository, new SuperAdmin());
            Authorization = new AuthorizationManager<Usuario, Rol, Permiso, Empresa, EmpresaDto, PermisoDto, RolDto, UsuarioDto>(Repository, new SuperAdmin());
            ContainerBootstrapper.Container.RegisterInstance<IRepositoryFactory>(Repository);
            // Registered as IAuthorizationManager, the field's declared type.
            ContainerBootstrapper.Container.RegisterInstance(Authorization);
        }

        protected Usuario AddUser(string login, string password, Rol role = null, params Permiso[] permissions)
        {
            // The password is hashed with the login, as SuperAdmin.Hash is, and the role may stay
            // null.
            var user = new Usuario { UserName = login, HashedPassword = AuthenticationUtils.CalculateHash(password, login), Role = role };
            foreach (var permission in permissions) user.Permissions.Add(permission);
            // SaveOrUpdate gives the user the next Id and stores a copy, so later changes to the
            // returned object need another save.
            Repository.SaveOrUpdate(user);
            return user;
        }

        protected static Permiso Permit(string identifier, Empresa ambit)
        {
            // With AppliesAmbitSecurity on, the permission holds only within the given ambit.
            return new Permiso { Identifier = identifier, Ambit = ambit, AppliesAmbitSecurity = true };
        }
    }
}
