using System;
using System.Linq;

namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// Transforma entidades en modelos de proyección (DTO). Un origen null da null.
    /// </summary>
    public interface ITypeAdapter
    {
        TTarget Adapt<TTarget>(object source);

        TTarget Adapt<TSource, TTarget>(TSource source);

        /// <summary>
        /// La proyección se añade a la consulta, que solo se ejecuta al enumerarla.
        /// </summary>
        IQueryable<TTarget> Adapt<TSource, TTarget>(IQueryable<TSource> source);

        object Adapt(Type targetType, object source);

        /// <summary>
        /// Vuelve a leer la entidad con el repositorio indicado antes de transformarla, para que sus
        /// referencias estén cargadas.
        /// </summary>
        object Adapt(Type targetType, object source, IRepositoryFactory repositoryFactory);
    }
}
