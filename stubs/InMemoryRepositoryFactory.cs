// Stand-in for the framework's data layer and its database server: the entities live in memory, for
// as long as this instance does. Every member does the work the real repository does over its tables:
// it stores and hands out copies, so a change reaches the store only through SaveOrUpdate, and a
// condition that reads through a null reference is no match, as in a database query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;

namespace Ralrolio.Stubs
{
    public class InMemoryRepositoryFactory : IRepositoryFactory, IRepositoryFactoryWithTypeId<int>
    {
        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly List<Entity> entities = new List<Entity>();

        /// <summary>
        /// Copies of the stored entities of type T. Their references are already in memory, so
        /// the related properties need no loading.
        /// </summary>
        public IQueryable<T> GetAll<T>(params Expression<Func<T, object>>[] relatedProperties) where T : Entity
        {
            return entities.OfType<T>().Select(Copy).ToList().AsQueryable();
        }

        public T GetById<T>(int id, params Expression<Func<T, object>>[] relatedProperties) where T : Entity
        {
            return GetAll<T>().FirstOrDefault(x => x.Id == id);
        }

        public T GetSingleMatching<T>(ISpecification<T> specification) where T : Entity
        {
            return GetAllMatching(specification).SingleOrDefault();
        }

        public IQueryable<T> GetAllMatching<T>(ISpecification<T> specification) where T : Entity
        {
            var condition = specification.IsSatisfiedBy().Compile();
            return entities.OfType<T>().Where(x => Matches(condition, x)).Select(Copy).ToList().AsQueryable();
        }

        private static bool Matches<T>(Func<T, bool> condition, T entity)
        {
            try
            {
                return condition(entity);
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        private static T Copy<T>(T entity) where T : Entity
        {
            return (T)memberwiseClone.Invoke(entity, null);
        }

        /// <summary>
        /// A new entity gets the next Id of its type; a stored one with the same Id is replaced.
        /// </summary>
        public void SaveOrUpdate<T>(T entity) where T : Entity
        {
            var sameType = entities.Where(x => x.GetType() == entity.GetType()).ToList();
            if (entity.Id == 0)
                entity.Id = sameType.Select(x => x.Id).DefaultIfEmpty().Max() + 1;

            entities.RemoveAll(x => sameType.Contains(x) && x.Id == entity.Id);
            entities.Add(Copy(entity));
        }

        public void Delete<T>(int id) where T : Entity
        {
            entities.RemoveAll(x => x is T && x.Id == id);
        }

        public void DeleteRange<T>(IEnumerable<T> toDelete) where T : Entity
        {
            foreach (var entity in toDelete.ToList())
                entities.RemoveAll(x => x.GetType() == entity.GetType() && x.Id == entity.Id);
        }

        public int GetFirstId<T>() where T : Entity
        {
            return GetAll<T>().Select(x => x.Id).DefaultIfEmpty().Min();
        }
    }
}
