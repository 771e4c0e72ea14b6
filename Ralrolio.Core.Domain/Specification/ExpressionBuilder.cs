using System;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain.Specification
{
    public static class ExpressionBuilder
    {
        /// <summary>
        /// Une dos condiciones con AND sobre el parámetro de la primera, de modo que el resultado
        /// sigue siendo traducible por un proveedor de consultas.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            var secondBody = new ParameterReplacer(second.Parameters[0], first.Parameters[0]).Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, secondBody), first.Parameters);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == from ? to : base.VisitParameter(node);
            }
        }
    }
}
