/*
 * Tests DtoEntityPropertyReplicator, which copies values between DTOs and entities by member name.
 * A member with no counterpart in the source keeps its value. Passing true excludes identifying
 * members: Id and DomainSignature members stay at their defaults unless they are also marked
 * Clonable. CloneList builds such copies for each item of a list and hands them to a
 * caller-supplied add function.
 */
using System;
using System.Collections.Generic;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class ReplicatorTests
    {
        private static UserActivity Stored()
        {
            return new UserActivity { Id = 7, User = "ana", ViewName = "Nominas", OpeningDate = new DateTime(2026, 1, 5), Empresa = "Lugo" };
        }

        [Fact]
        public void Values_are_copied_by_name_and_members_without_counterpart_are_left_alone()
        {
            // TypeName is preset because the DTO has no such member, so it shows that unmatched
            // members are not overwritten.
            var audit = new Audit { TypeName = "Nomina" };

            DtoEntityPropertyReplicator.CopyPropertyValuesFromDto(audit, new UserActivityDto { Id = 4, User = "ana", ViewName = "Nominas" });

            Assert.Equal(4, audit.Id);
            Assert.Equal("ana", audit.User);
            Assert.Equal("Nomina", audit.TypeName);
        }

        [Fact]
        public void Excluding_identifiers_keeps_the_id_and_the_signature()
        {
            // With exclusion on, Id stays 0 and User stays null, so User is treated as identifying
            // here, while Empresa is still copied.
            var copy = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto(new UserActivity(), Stored(), true);
            Assert.Equal(0, copy.Id);
            Assert.Null(copy.User);
            Assert.Equal("Lugo", copy.Empresa);

            // Without the flag, the entity-to-entity copy carries the Id over, giving 7.
            Assert.Equal(7, DtoEntityPropertyReplicator.CopyPropertyValuesEntityFromEntity(new UserActivity(), Stored()).Id);
        }

        /// <summary>
        /// Splits the three cases: a signature member that is also Clonable (Codigo), a
        /// signature-only member (Empleado) and a plain member (Mes).
        /// </summary>
        private class Nomina : Entity
        {
            [DomainSignature]
            [Clonable]
            public string Codigo { get; set; }

            [DomainSignature]
            public string Empleado { get; set; }

            public string Mes { get; set; }
        }

        [Fact]
        public void Excluding_identifiers_between_entities_still_copies_clonable_signature_members()
        {
            var original = new Nomina { Id = 3, Codigo = "N-1", Empleado = "ana", Mes = "Enero" };

            // Expected outcome: Id 0 and Empleado null are excluded, Codigo is copied because
            // Clonable overrides the exclusion, and Mes is copied as an ordinary member.
            var copy = DtoEntityPropertyReplicator.CopyPropertyValuesEntityFromEntity(new Nomina(), original, true);

            Assert.Equal(0, copy.Id);
            Assert.Null(copy.Empleado);
            Assert.Equal("N-1", copy.Codigo);
            Assert.Equal("Enero", copy.Mes);
        }

        [Fact]
        public void CloneList_hands_each_copy_without_id_to_the_add_method()
        {
            var source = new List<UserActivity> { Stored(), Stored() };
            var added = new List<UserActivity>();

            // The factory supplies each blank target, and the add function receives each copy; the
            // asserts show two new instances with Id 0 and Empresa copied.
            DtoEntityPropertyReplicator.CloneList(source, () => new UserActivity(), x => { added.Add(x); return x; });

            Assert.Equal(2, added.Count);
            Assert.All(added, x => Assert.Equal(0, x.Id));
            Assert.All(added, x => Assert.Equal("Lugo", x.Empresa));
            Assert.DoesNotContain(source[0], added);
        }
    }
}
