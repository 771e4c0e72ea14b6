/*
 * Contract exposing a UserName; UserSpecifications.UserByLogin filters users through it.
 */
namespace Ralrolio.Core.Domain.Entities.Security
{
    public interface IUser
    {
        string UserName { get; }
    }
}
