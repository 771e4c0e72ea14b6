using System.Collections.Generic;
using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Unity;

namespace Ralrolio.Core.Application.Tests
{
    // A caller's subclass of the service: a write permission of its own, a BeforeDelete hook, and the
    // protected collection helper opened to the tests. Internal, so the container's convention
    // leaves it out.
    internal class ActivityServiceProbe : UserActivityService
    {
        private readonly string crudPermission;

        public ActivityServiceProbe(IRepositoryFactory repositoryFactory, IAuthorizationManager authorizationManager, string crudPermission = "")
            : base(repositoryFactory, ContainerBootstrapper.Container.Resolve<ITypeAdapter>(), authorizationManager, new EntityDuplicateChecker(repositoryFactory))
        {
            this.crudPermission = crudPermission;
        }

        public List<int> BeforeDeleted { get; } = new List<int>();

        protected override string CrudPermission
        {
            get { return crudPermission; }
        }

        public override void BeforeDelete(int entityId)
        {
            BeforeDeleted.Add(entityId);
        }

        public void FillFromDtos(IList<UserActivity> entities, IList<UserActivityDto> dtos, bool removePhysically)
        {
            EntitiesFromDtos(entities, dtos, () => new UserActivity(), x => { entities.Add(x); return x; }, removePhysically);
        }
    }
}
