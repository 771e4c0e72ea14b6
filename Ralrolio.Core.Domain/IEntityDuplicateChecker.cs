/*
 * Contract asking whether another stored entity has the same signature values as this one.
 */
using Ralrolio.Core.Domain.Entities;

namespace Ralrolio.Core.Domain
{
    public interface IEntityDuplicateChecker
    {
        bool DoesDuplicateExist<TEntity>(TEntity entity) where TEntity : Entity;
    }
}
