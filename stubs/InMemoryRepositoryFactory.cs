// Stand-in for the framework's data layer and its database server: the entities live in memory, for
// as long as this instance does. Every member does the work the real repository does over its tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;

namespace Ralrolio.Stubs
{
    public class InMemoryRepositoryFactory : IRepositoryFactory, IRepositoryFactoryWithTypeId<int>
    {
        private readonly List<Entity> entities = new List<Entity>();

        /// <summary>
        /// A snapshot of the stored entities of type T. Their references are already in memory, so
        /// the related properties need no loading.
        /// </summary>
        public IQueryable<T> GetAll<T>(params Expression<Func<T, object>>[] relatedProperties) where T : Entity
        {
            return entities.OfType<T>().ToList().AsQueryable();
        }

        public T GetById<T>(int id, params Expression<Func<T, object>>[] relatedProperties) where T : Entity
        {
            return GetAll<T>().FirstOrDefault(x => x.Id == id);
        }

        public T GetSingleMatching<T>(ISpecification<T> specification) where T : Entity
        {
            return GetAll<T>().SingleOrDefault(specification.IsSatisfiedBy());
        }

        public IQueryable<T> GetAllMatching<T>(ISpecification<T> specification) where T : Entity
        {
            return GetAll<T>().Where(specification.IsSatisfiedBy());
        }

        /// <summary>
        /// A new entity gets the next Id of its type; a stored one with the same Id is replaced.
        /// </summary>
        public void SaveOrUpdate<T>(T entity) where T : Entity
        {
            var sameType = entities.Where(x => x.GetType() == entity.GetType()).ToList();
            if (entity.Id == 0)
                entity.Id = sameType.Select(x => x.Id).DefaultIfEmpty().Max() + 1;

            if (entities.Contains(entity)) return;

            entities.RemoveAll(x => sameType.Contains(x) && x.Id == entity.Id);
            entities.Add(entity);
        }

        public void Delete<T>(int id) where T : Entity
        {
            entities.RemoveAll(x => x is T && x.Id == id);
        }

        public void DeleteRange<T>(IEnumerable<T> toDelete) where T : Entity
        {
            foreach (var entity in toDelete.ToList())
                entities.Remove(entity);
        }

        public int GetFirstId<T>() where T : Entity
        {
            return GetAll<T>().Select(x => x.Id).DefaultIfEmpty().Min();
        }
    }
}
