/*
 * Base entity whose Id type is the generic parameter; Entity fixes it to int.
 */
namespace Ralrolio.Core.Domain.Entities
{
    public abstract class EntityWithTypedId<TTypeId> : BaseObject
    {
        public TTypeId Id { get; set; }
    }
}
