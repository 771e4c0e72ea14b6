/*
 * Plugs an application's concrete company, permission, role and user types into the generic
 * security library and runs one pass through it. Main sets the thread principal, registers the
 * repository and authorization manager in the container, and seeds a company, a role with one
 * permission, a user and an audit row. It then logs the user in, checks two permissions, saves and
 * lists a screen activity, and prints the audits. The registrations must come before the services
 * are resolved from the container.
 */
using System;
using System.Threading;
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Application.Authorization;
using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Utils;
using Ralrolio.Stubs;
using Unity;

namespace Ralrolio.Core.Application.Example
{
    // An application's own security types over the library's generic ones.
    public class Empresa : Entity { public string Nombre { get; set; } }
    /// <summary>
    /// MapFrom pairs each DTO with its entity; AutoMapperTypeAdapter creates these maps only if
    /// this assembly's name starts with Ralrolio, since it scans only such assemblies.
    /// </summary>
    [MapFrom(typeof(Empresa))] public class EmpresaDto : BaseDto { public string Nombre { get; set; } }
    public class Permiso : Permission<Empresa> { }
    [MapFrom(typeof(Permiso))] public class PermisoDto : PermissionDto<EmpresaDto> { }
    public class Rol : UserRole<Permiso, Empresa> { }
    [MapFrom(typeof(Rol))] public class RolDto : UserRoleDto<PermisoDto, EmpresaDto> { }
    public class Usuario : User<Rol, Permiso, Empresa> { }
    [MapFrom(typeof(Usuario))] public class UsuarioDto : UserDto<RolDto, PermisoDto, EmpresaDto> { }

    /// <summary>
    /// This application has no super-administrator: every user is a stored one.
    /// </summary>
    public class SinSuperAdmin : ISuperAdminProvider<Usuario, Rol, Permiso, Empresa>
    {
        /// <summary>
        /// Neither method recognizes any login or password.
        /// </summary>
        public bool IsSuperAdmin(string login, string password) { return false; }
        public Usuario AuthenticateUser(string login, string password) { return null; }
    }

    public static class Program
    {
        public static void Main()
        {
            // The caller's part: the thread's Principal, the data layer (here the in-memory stand-in)
            // and the authorization manager registered in the container.
            Thread.CurrentPrincipal = new Principal<Permiso, Empresa, PermisoDto, EmpresaDto, RolDto>();
            var repository = new InMemoryRepositoryFactory();
            var superAdmin = new SinSuperAdmin();
            // The first read of Container builds it lazily, constructing the type adapter and
            // registering the marked classes; these registrations have to happen before any
            // Resolve below.
            ContainerBootstrapper.Container.RegisterInstance<IRepositoryFactory>(repository);
            ContainerBootstrapper.Container.RegisterInstance<IAuthorizationManager>(
                new AuthorizationManager<Usuario, Rol, Permiso, Empresa, EmpresaDto, PermisoDto, RolDto, UsuarioDto>(repository, superAdmin));

            // What the database holds.
            var lugo = new Empresa { Nombre = "Lugo" };
            // Saved with Id 0, the company receives its Id from the repository on this call.
            repository.SaveOrUpdate(lugo);
            var rol = new Rol { Name = "Nominas", Description = "Gestión de nóminas" };
            rol.Permissions.Add(new Permiso { Identifier = "Nominas", Ambit = lugo, AppliesAmbitSecurity = true });
            // The hash uses the same login and password passed to AuthenticateUser below, in
            // CalculateHash's argument order.
            repository.SaveOrUpdate(new Usuario { UserName = "ana", HashedPassword = AuthenticationUtils.CalculateHash("secreto", "ana"), Role = rol });
            repository.SaveOrUpdate(new Audit { TypeName = "Nomina", EntityId = 1, Action = AuditAction.Insert, ActionName = "Alta", User = "ana", AuditDate = DateTime.Now });

            var authentication = new AuthenticationProvider<Usuario, Empresa, UsuarioDto, EmpresaDto, Permiso, PermisoDto, Rol, RolDto>(repository, superAdmin);
            var user = authentication.AuthenticateUser("ana", "secreto");
            Console.WriteLine($"Logged in: {authentication.GetCurrentUserName()} (id {authentication.GetCurrentUserId()}), role {user.Role}");

            // Container.Resolve is called directly, so unlike ContainerBootstrapper.Resolve it
            // does not fall back to null for an unregistered type.
            var authorization = ContainerBootstrapper.Container.Resolve<IAuthorizationManager>();
            Console.WriteLine($"Permission Nominas: {authorization.HasPermission("Nominas")}; permission Ventas: {authorization.HasPermission("Ventas")}");

            // This service is not registered in Main, so it has to come from the container's
            // convention scan.
            var activities = ContainerBootstrapper.Container.Resolve<IUserActivityService>();
            var activity = activities.NewDto();
            activity.User = user.UserName;
            activity.ViewName = "Nominas";
            // Opening time set five minutes back; ClosingDate is left unset here.
            activity.OpeningDate = DateTime.Now.AddMinutes(-5);
            activity.Empresa = lugo.Nombre;
            activities.SaveOrUpdate(activity);
            // Passes null first, then the user name and the span from midnight today to now.
            foreach (var saved in activities.GetAllFiltered(null, user.UserName, DateTime.Today, DateTime.Now))
                Console.WriteLine($"Activity {saved.Id}: {saved.User} in {saved.ViewName} ({saved.Empresa}) since {saved.OpeningDate:HH:mm}, {(saved.ClosingDate == null ? "still open" : "closed")}");

            // Nothing is added to VariablesAccesibles.TablasExcluidas here, so it stays at its
            // empty default.
            foreach (var audit in ContainerBootstrapper.Container.Resolve<IAuditService>().GetAllAudits())
                Console.WriteLine($"Audit: {audit.ActionName} of {audit.TypeName} {audit.EntityId} by {audit.User} at {audit.AuditDate:HH:mm}");
        }
    }
}
