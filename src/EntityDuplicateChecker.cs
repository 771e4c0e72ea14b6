using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;

namespace Ralrolio.Core.Application
{

    ///<summary>
    /// Verificador de cuando una entidad es duplicada. Utiliza los parámetros individuales
    /// que son marcados con atributos. Para indicar que una propiedad debería ser tenido en cuenta
    /// para la signatura del compuesto, use el atributo <see cref="Entity.SignatureProperty"/>.
    /// Las relaciones entre la entidad y las propiedades se basan en AND y no en OR. Soporta
    /// verificación básica para entidadades complejas, por lo tanto pueden existir problemas
    /// si la entidad se construye a partir de otra. Las recomendaciones es que estos
    /// casos utilicen sus propias reglas.
    /// </summary>
    public class EntityDuplicateChecker: IEntityDuplicateChecker, ITransientDependency
    {
    private IRepositoryFactory repositoryFactory;

        public EntityDuplicateChecker(IRepositoryFactory repositoryFactory)
        {
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Checks for duplicate entries.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// True when a duplicate exists.
        /// </returns>
        /// <exception cref="ArgumentNullException">Raised when entity is null.</exception>
        public bool DoesDuplicateExist<TEntity>(TEntity entity) where TEntity : Entity
        {
            if (entity == null) throw new ArgumentNullException("entity");

            //No signature properties, no duplicate check possible
            if (!entity.GetSignatureProperties().Any()) return false;

            // The filter is applied to every stored record of TEntity, and any single match counts
            // as a duplicate.
            return repositoryFactory.GetAllMatching(CreateSpecification(entity)).Any();
        }

        private static ISpecification<TEntity> CreateSpecification<TEntity>(TEntity entity)
            where TEntity : Entity
        {
            //Get all for type, but apply a special criteria for searching to remove current entity from the list during a test
            var specification = new DirectSpecification<TEntity>(e => e.Id != entity.Id);

            // Starts from the criteria that excludes the record being checked, so a stored record
            // never counts as its own duplicate.
            return CreateSpecification(specification.IsSatisfiedBy(), entity);
        }

        private static ISpecification<TEntity> CreateSpecification<TEntity, TAggregate>(
            Expression<Func<TEntity, bool>> criteria, TAggregate entity)
            where TEntity : Entity
            where TAggregate : Entity
        {
            criteria = AppendSignaturePropertyCriteriaTo(criteria, entity);
            return new DirectSpecification<TEntity>(criteria);
        }

        private static Expression<Func<TEntity, bool>> AppendSignaturePropertyCriteriaTo<TEntity>(
            Expression<Func<TEntity, bool>> criteria, Entity entity)
            where TEntity : Entity
        {
            // Each signature property is ANDed onto the criteria. A duplicate must match every
            // property, and their order does not change the result.
            foreach (var signatureProperty in entity.GetSignatureProperties())
            {
                var propertyType = signatureProperty.PropertyType;
                var propertyValue = signatureProperty.GetValue(entity, null);

                // Entity-typed properties must be checked first. Related records are matched by
                // their Id, not by object equality, so they must not reach the value branches
                // below.
                if (propertyType.IsSubclassOf(typeof(Entity)))
                {
                    criteria = AppendEntityPropertyCriteriaTo(criteria, (Entity)propertyValue, signatureProperty);
                }
                else if (propertyType.IsSubclassOf(typeof(object)))
                {
                    criteria = AppendObjectPropertyCriteriaTo(criteria, propertyValue, signatureProperty);
                }
                else if (propertyType == typeof(DateTime))
                {
                    criteria = AppendObjectPropertyCriteriaTo(criteria, propertyValue, signatureProperty);
                }
                else if (propertyType == typeof(string))
                {
                    criteria = AppendObjectPropertyCriteriaTo(criteria, propertyValue, signatureProperty);
                }
                else if (propertyType.IsValueType)
                {
                    criteria = AppendObjectPropertyCriteriaTo(criteria, propertyValue, signatureProperty);
                }
                else
                {
                    // A type no branch accepts stops the whole check with an exception rather than
                    // skipping that property.
                    throw new ApplicationException("Can't determine how to use " + entity.GetType() + "." + signatureProperty.Name + " when looking for duplicate entries. To remedy this, you can create a custom validator or report an issue to the S#arp Architecture project, detailing the type that you'd like to be accommodated.");
                }
            }

            return criteria;
        }

        private static Expression<Func<TEntity, bool>> AppendObjectPropertyCriteriaTo<TEntity>
            (Expression<Func<TEntity, bool>> criteria, object propertyValue, PropertyInfo signatureProperty)
            where TEntity : Entity
        {
            // The constant is typed as the property's type so Expression.Equal sees matching
            // operand types, including when the value is null.
            var valueExpression = Expression.Constant(propertyValue, signatureProperty.PropertyType);

            var entityParameter = Expression.Parameter(typeof(TEntity));
            // The signature property is looked up by name on TEntity, so it must exist on TEntity
            // and not only on a derived runtime type.
            var entityMember = Expression.PropertyOrField(entityParameter, signatureProperty.Name);
            var comparison = Expression.Equal(entityMember, valueExpression);


            var propertyCriteria = Expression.Lambda<Func<TEntity, bool>>(comparison, entityParameter);

            return ExpressionBuilder.And(criteria, propertyCriteria);
        }

        private static Expression<Func<TEntity, bool>> AppendEntityPropertyCriteriaTo<TEntity>(
            Expression<Func<TEntity, bool>> criteria, Entity propertyValue, PropertyInfo signatureProperty)
            where TEntity : Entity
        {
            //Prepare the relation
            var entityParameter = Expression.Parameter(typeof(TEntity));
            var entityMember = Expression.PropertyOrField(entityParameter, signatureProperty.Name);
            // Compares the related record's Id through the navigation property, so the related
            // type must expose a member named Id.
            var entityIdMember = Expression.PropertyOrField(entityMember, "Id");

            //Prepare the value for the test
            var entityValueId = (propertyValue == null) ? 0 : propertyValue.Id;
            var valueExpression = Expression.Constant(entityValueId);

            //Build and add the expression
            var comparison = Expression.Equal(entityIdMember, valueExpression);
            var propertyCriteria = Expression.Lambda<Func<TEntity, bool>>(comparison, entityParameter);

            return ExpressionBuilder.And(criteria, propertyCriteria);
        }
    }
}
