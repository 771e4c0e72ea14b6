/*
 * Grants every read: CanRead returns true for any entity type and any ambit, including null,
 * without consulting the stored repository factory or any user.
 */
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Application.Authorization.Interfaces;

namespace Ralrolio.Core.Application.Authorization
{
    public class AuthorizationManagerWithTypeId<TTypeId> : IAuthorizationManagerWithTypeId<TTypeId>
    {
        /// <summary>
        /// The factory is kept for callers through the public getter, and CanRead does not use it.
        /// </summary>
        public AuthorizationManagerWithTypeId(IRepositoryFactoryWithTypeId<TTypeId> repositoryFactory)
        {
            this.RepositoryFactory = repositoryFactory;
        }

        public IRepositoryFactoryWithTypeId<TTypeId> RepositoryFactory { get; private set; }

        /// <summary>
        /// Every read is allowed.
        /// </summary>
        public bool CanRead<TEntity>(Entity ambit) where TEntity : EntityWithTypedId<TTypeId>
        {
            return true;
        }
    }
}
