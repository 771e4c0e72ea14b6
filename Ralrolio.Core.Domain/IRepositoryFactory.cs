using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;

namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// Acceso a los datos de las entidades. Las expresiones de propiedades relacionadas indican las
    /// referencias que se cargan junto a la entidad.
    /// </summary>
    public interface IRepositoryFactory
    {
        IQueryable<T> GetAll<T>(params Expression<Func<T, object>>[] relatedProperties) where T : Entity;

        /// <summary>
        /// Devuelve null si no existe ninguna entidad con ese id.
        /// </summary>
        T GetById<T>(int id, params Expression<Func<T, object>>[] relatedProperties) where T : Entity;

        T GetSingleMatching<T>(ISpecification<T> specification) where T : Entity;

        IQueryable<T> GetAllMatching<T>(ISpecification<T> specification) where T : Entity;

        /// <summary>
        /// Una entidad con Id 0 recibe su Id al guardarse.
        /// </summary>
        void SaveOrUpdate<T>(T entity) where T : Entity;

        void Delete<T>(int id) where T : Entity;

        void DeleteRange<T>(IEnumerable<T> entities) where T : Entity;

        /// <summary>
        /// El menor Id guardado, o 0 si no hay ninguna entidad.
        /// </summary>
        int GetFirstId<T>() where T : Entity;
    }
}
