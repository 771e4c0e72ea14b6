/*
 * Declares a read check for an entity type whose ids are TTypeId, within an ambit entity.
 */
using Ralrolio.Core.Domain.Entities;

namespace Ralrolio.Core.Application.Authorization.Interfaces
{
    public interface IAuthorizationManagerWithTypeId<TTypeId>
    {
        bool CanRead<TEntity>(Entity ambit) where TEntity : EntityWithTypedId<TTypeId>;
    }
}
