using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Application.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Audit;

namespace Ralrolio.Core.Application
{
    public class UserActivityService : 
        BaseService<UserActivity, UserActivityDto>, 
        IUserActivityService
    {
        public UserActivityService(
            IRepositoryFactory repositoryFactory, 
            ITypeAdapter typeAdapter, 
            IAuthorizationManager authManager, 
            IEntityDuplicateChecker entityDuplicateChecker) :
            base(repositoryFactory, typeAdapter, authManager, entityDuplicateChecker) { }

       
        public override UserActivityDto Clone(int entityId)
       	{
			var entity = GetEntityById(entityId);
			// Values are copied into a separate new instance, so the returned DTO is not built
			// from the stored entity.
			var clon = new UserActivity();
			clon = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto<UserActivity, UserActivity>(clon, entity, true);

			return clon.ProjectedAs<UserActivityDto>(TypeAdapter);
		}

		/// <summary>
		/// New DTOs get a fresh entity. Others load the stored entity by Id, and the DTO's values
		/// then overwrite it.
		/// </summary>
		public override UserActivity EntityFromDto(UserActivityDto dto)
        {
			UserActivity entity;
			if (dto.IsNew)
				entity = new UserActivity();
			else
				entity = GetEntityById(dto.Id);

			entity = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto<UserActivity, UserActivityDto>(entity, dto, false);
			return entity;
		}

        public override UserActivityDto NewDto()
        {
            return new UserActivity().ProjectedAs<UserActivityDto>(TypeAdapter);
        }

        public IList<string> GetViewNames()
        {
            var query = RepositoryFactory.GetAll<UserActivity>(x => x.ViewName);
            // Each screen name is listed once, however many records use it.
            return query.Select(x => x.ViewName).Distinct().ToList();
        }

        public IList<UserActivityDto> GetAllFiltered(string vista, string usuario, DateTime desde, DateTime hasta)
        {
            var res = GetAll();
            // A record matches when its activity period overlaps the range: it closes on or after
            // desde and opens on or before hasta. For example, activity from 10:00 to 11:00
            // matches a range from 10:30 to 12:00. An activity still open (no ClosingDate) matches
            // every range that ends on or after its opening. A null or empty vista or usuario skips that
            // filter.
            res = res.Where(x => (string.IsNullOrEmpty(vista) || x.ViewName == vista) 
                && (string.IsNullOrEmpty(usuario) || x.User == usuario)
                && (x.ClosingDate == null || x.ClosingDate.Value >= desde)
                && x.OpeningDate <= hasta ).ToList();
            return res;
        }


    }
}
