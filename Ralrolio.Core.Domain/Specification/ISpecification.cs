using System;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain.Specification
{
    public interface ISpecification<T>
    {
        /// <summary>
        /// La condición que cumplen los objetos de la especificación.
        /// </summary>
        Expression<Func<T, bool>> IsSatisfiedBy();
    }
}
