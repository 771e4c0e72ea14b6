/*
 * Checks EntityDuplicateChecker against the in-memory repository: a duplicate is another stored
 * entity whose signature values all match, with related entities compared by Id.
 */
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class DuplicateCheckerTests : CallerFixture
    {
        [Fact]
        public void A_duplicate_matches_every_signature_value_related_entities_by_id()
        {
            var checker = new EntityDuplicateChecker(Repository);
            var madrid = new Empresa { Nombre = "Madrid" };
            var lugo = new Empresa { Nombre = "Lugo" };
            Repository.SaveOrUpdate(madrid);
            Repository.SaveOrUpdate(lugo);
            var stored = new Permiso { Identifier = "Nominas", Ambit = madrid };
            Repository.SaveOrUpdate(stored);

            // A new Empresa that carries only madrid's Id counts as madrid.
            Assert.True(checker.DoesDuplicateExist(new Permiso { Identifier = "Nominas", Ambit = new Empresa { Id = madrid.Id } }));
            Assert.False(checker.DoesDuplicateExist(new Permiso { Identifier = "Nominas", Ambit = lugo }));
            Assert.False(checker.DoesDuplicateExist(new Permiso { Identifier = "Ventas", Ambit = madrid }));
            // The stored entity itself is not its own duplicate.
            Assert.False(checker.DoesDuplicateExist(stored));
            Assert.False(checker.DoesDuplicateExist(new Empresa { Nombre = "Madrid" }));

            Repository.SaveOrUpdate(new Permiso { Identifier = "Ventas" });
            // The stored Ventas permission has a null Ambit, and a condition that reads through it
            // is no match, so there is no duplicate.
            Assert.False(checker.DoesDuplicateExist(new Permiso { Identifier = "Ventas", Ambit = madrid }));
        }
    }
}
