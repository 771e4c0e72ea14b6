/*
 * Checks the audit service that the shared Unity container resolves, which reads this fixture's
 * repository. It filters audits by type name, user and a date range, and never returns a type
 * listed in the static VariablesAccesibles.TablasExcluidas. Dispose empties that list after each
 * test, because it is static and outlives the test instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Unity;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class AuditServiceTests : CallerFixture, IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 1, 5);

        public void Dispose()
        {
            VariablesAccesibles.TablasExcluidas = new List<string>();
        }

        [Fact]
        public void Audits_are_filtered_with_inclusive_dates_and_excluded_tables_never_return()
        {
            Repository.SaveOrUpdate(new Audit { TypeName = "Nomina", User = "ana", AuditDate = Day.AddDays(1) });
            Repository.SaveOrUpdate(new Audit { TypeName = "Empleado", User = "eva", AuditDate = Day.AddDays(2) });
            Repository.SaveOrUpdate(new Audit { TypeName = "Sesion", User = "ana", AuditDate = Day.AddDays(2) });
            // Sesion is excluded here, so none of the queries below return its audit, even where
            // its user or date matches.
            VariablesAccesibles.TablasExcluidas = new List<string> { "Sesion" };
            var service = ContainerBootstrapper.Container.Resolve<IAuditService>();

            Assert.Equal(new[] { "Nomina", "Empleado" }, service.GetAllAudits().Select(x => x.TypeName));
            Assert.Equal(new[] { "Nomina" }, service.GetAllAudits(null, "ana", null, null).Select(x => x.TypeName));
            // An empty user string acts as no user filter, so eva's audit still comes back.
            Assert.Equal(new[] { "Empleado" }, service.GetAllAudits("Empleado", "", null, null).Select(x => x.TypeName));
            // Both bounds are inclusive, so Day+1 to Day+2 keeps the audits dated exactly on each
            // bound.
            Assert.Equal(new[] { "Nomina", "Empleado" }, service.GetAllAudits(null, null, Day.AddDays(1), Day.AddDays(2)).Select(x => x.TypeName));
            // A start one tick past Day+1 drops Nomina, which is dated exactly Day+1.
            Assert.Equal(new[] { "Empleado" }, service.GetAllAudits(null, null, Day.AddDays(1).AddTicks(1), null).Select(x => x.TypeName));
            // An end one tick before the earliest audit leaves nothing.
            Assert.Empty(service.GetAllAudits(null, null, null, Day.AddDays(1).AddTicks(-1)));
        }
    }
}
