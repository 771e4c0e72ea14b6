/*
 * Specification that wraps a ready-made expression and hands it back unchanged.
 */
using System;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain.Specification
{
    /// <summary>
    /// Especificación dada directamente por su expresión.
    /// </summary>
    public class DirectSpecification<T> : ISpecification<T>
    {
        private readonly Expression<Func<T, bool>> criteria;

        public DirectSpecification(Expression<Func<T, bool>> criteria)
        {
            this.criteria = criteria;
        }

        /// <summary>
        /// Returns the same expression instance on each call.
        /// </summary>
        public Expression<Func<T, bool>> IsSatisfiedBy()
        {
            return criteria;
        }
    }
}
