/*
 * Checks the DTO base behaviour without a repository or container. It covers change tracking on
 * properties and collections, switching PropertyChanged off and on, validation errors by property
 * and in Error, permission checks on user and role DTOs, and translated permission labels. The
 * assembly attribute below turns off parallel runs for every test class here, since the other
 * classes share the static container and VariablesAccesibles.
 */
using System.Collections.Generic;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Application.Dto.SaveLayout;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrolio.Core.Application.Tests
{
    public class DtoTests
    {
        [Fact]
        public void A_property_set_with_tracking_on_marks_the_dto_changed()
        {
            var dto = new UserActivityDto();
            // HasChanges turns true only once tracking is on, and setting it to false clears it.
            dto.EnableTrackChanges();

            dto.ViewName = "Nominas";

            Assert.True(dto.HasChanges);

            dto.HasChanges = false;
            Assert.False(dto.HasChanges);
        }

        [Fact]
        public void Items_added_to_and_removed_from_a_tracked_collection_are_marked()
        {
            var user = new UsuarioDto();
            var permission = new PermisoDto();
            user.EnableTrackChanges();

            // A tracked collection marks the added item IsAdded and its owner changed.
            user.Permissions.Add(permission);
            Assert.True(permission.IsAdded);
            Assert.True(user.HasChanges);

            // Removing the item marks it IsRemoved and clears IsAdded.
            user.Permissions.Remove(permission);
            Assert.True(permission.IsRemoved);
            Assert.False(permission.IsAdded);
        }

        [Fact]
        public void Notifying_is_switched_off_and_back_on()
        {
            var dto = new UserActivityDto();
            var raised = new List<string>();
            dto.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            dto.DisableNotifying();
            dto.User = "ana";
            // With notifying off, the set raises nothing; once it is back on, only the later set
            // raises, once, for User.
            Assert.Empty(raised);

            dto.EnableNotifying();
            dto.User = "eva";
            Assert.Equal(new[] { "User" }, raised);
        }

        [Fact]
        public void Validation_errors_show_in_Error_and_by_property()
        {
            var layout = new LayoutDto { Screen = "Nominas", Grid = "Empleados" };
            // Validate fills the per-property errors: Name was left empty and reports one, while
            // Screen was set and reports none.
            layout.Validate();
            Assert.NotNull(layout["Name"]);
            Assert.Null(layout["Screen"]);

            var role = new RolDto();
            role.Validate();
            Assert.False(role.IsValid);
            // Error writes each message followed by " .", as the later assert shows, so the
            // trailing dot is trimmed before searching.
            Assert.Contains(role["Name"].TrimEnd('.'), role.Error);

            // Setting Name clears its earlier error without another Validate call, since Error
            // then holds only the added message.
            role.Name = "Ventas";
            role.AddError("Description", "Demasiado corta");
            Assert.Equal("Demasiado corta", role["Description"]);
            Assert.Equal("Demasiado corta .", role.Error);

            role.RemoveErrors("Description");
            Assert.Null(role["Description"]);
            // With its last error removed, the role is valid again.
            Assert.True(role.IsValid);
        }

        [Fact]
        public void Users_are_allowed_by_their_permissions_and_roles_by_theirs_in_an_ambit()
        {
            var madrid = new EmpresaDto { Id = 1 };
            var lugo = new EmpresaDto { Id = 2 };

            var user = new UsuarioDto();
            user.Permissions.Add(new PermisoDto { Identifier = "AccesoEmpresas", Ambit = madrid, AppliesAmbitSecurity = true });
            // IsAllowedTo with only an id checks the AccesoEmpresas ambit: madrid's Id 1 passes, 2
            // fails, and the user holds no Nominas permission at all.
            Assert.True(user.IsAllowedTo(1));
            Assert.False(user.IsAllowedTo(2));
            Assert.False(user.IsAllowedTo("Nominas", 1));

            var role = new RolDto();
            role.Permissions.Add(new PermisoDto { Identifier = "Nominas", Ambit = madrid, AppliesAmbitSecurity = true });
            // A null ambit asks only whether the identifier is held; a given ambit must also match
            // the permission's.
            Assert.True(role.IsAllowedTo("Nominas", null));
            Assert.True(role.IsAllowedTo("Nominas", madrid));
            Assert.False(role.IsAllowedTo("Nominas", lugo));
            Assert.False(role.IsAllowedTo("Ventas", null));
        }

        [Fact]
        public void Permission_labels_are_translated_from_the_resources()
        {
            var permission = new PermisoDto { Name = "SeguridadWindows", Module = "SinTraduccion" };

            // Name has a resource text and comes back translated, the Module value comes back as
            // set, and with no group set, Grupo is null.
            Assert.Equal("Seguridad de Windows", permission.Nombre);
            Assert.Equal("SinTraduccion", permission.Modulo);
            Assert.Null(permission.Grupo);
        }
    }
}
