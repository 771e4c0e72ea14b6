/*
 * Builds a specification matching users whose UserName equals the login exactly, as an expression
 * a query provider can translate.
 */
using Ralrolio.Core.Domain.Specification;

namespace Ralrolio.Core.Domain.Entities.Security
{
    public static class UserSpecifications
    {
        public static ISpecification<TUser> UserByLogin<TUser>(string login) where TUser : Entity, IUser
        {
            return new DirectSpecification<TUser>(x => x.UserName == login);
        }
    }
}
