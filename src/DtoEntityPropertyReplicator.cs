/*
 * Copies values between objects by reflection, matching public instance fields and properties by
 * name. It can copy a DTO onto an entity, one entity onto another, or each item of a list onto
 * fresh instances. Both copy methods walk the source's members and find the same-named target
 * member. Properties go to a SetValue variant that first runs a settability check, then either
 * assigns the value or, for a target property whose type derives from BaseObject, works on the
 * nested object. The target is modified in place and also returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;

namespace Ralrolio.Core.Application
{
    public static class DtoEntityPropertyReplicator
    {
        public static TEntity CopyPropertyValuesFromDto<TEntity, TDto>(TEntity entity, TDto dto, bool excludeIdentifierValues = false) 
            where TEntity : class            
            where TDto : class
        {
            // A null target or source leaves everything untouched and returns the target as given,
            // and recursive calls for missing nested objects rely on this.
            if (entity == null || dto == null) return entity;

            IList<MemberInfo> dtoMembers = GetFieldsAndProperties(dto);
            IList<MemberInfo> entityMembers = GetFieldsAndProperties(entity);

            foreach (MemberInfo member in dtoMembers)
            {
                // With excludeIdentifierValues set, the target keeps its own value for members
                // named Id or Version, and for members marked DomainSignature but not Clonable.
                if (excludeIdentifierValues && (member.Name == "Id" || member.Name == "Version" || !IsClonable(member))) continue;

                Predicate<MemberInfo> nameEqualPredicate = x => x.Name == member.Name;

                // Members are matched by name only, so a source member with no same-named target
                // member is ignored.
                if (!entityMembers.ToList().Exists(nameEqualPredicate)) continue;

                var entityMember = entityMembers.ToList().Find(nameEqualPredicate);

                if (entityMember == null) continue;

                // The source member with this name must also be a field, since it is cast to
                // FieldInfo here.
                if (entityMember.MemberType == MemberTypes.Field)
                    SetValue(((FieldInfo)member), (FieldInfo)entityMember, entity, dto);

                if (entityMember.MemberType == MemberTypes.Property)
                    SetValue(((PropertyInfo)member), (PropertyInfo)entityMember, entity, dto,
                        excludeIdentifierValues);
            }

            return entity;
        }

        public static TEntity CopyPropertyValuesEntityFromEntity<TEntity>(TEntity entity, TEntity original, bool excludeIdentifierValues = false)
            where TEntity : class
        {
            if (entity == null || original == null) return entity;

            IList<MemberInfo> originalMembers = GetFieldsAndProperties(original);
            IList<MemberInfo> entityMembers = GetFieldsAndProperties(entity);

            foreach (MemberInfo member in originalMembers)
            {
                if (excludeIdentifierValues && (member.Name == "Id" || member.Name == "Version" || !IsClonable(member))) continue;

                Predicate<MemberInfo> nameEqualPredicate = x => x.Name == member.Name;

                if (!entityMembers.ToList().Exists(nameEqualPredicate)) continue;

                var entityMember = entityMembers.ToList().Find(nameEqualPredicate);

                if (entityMember == null) continue;

                if (entityMember.MemberType == MemberTypes.Field)
                    SetValue(((FieldInfo)member), (FieldInfo)entityMember, entity, original);

                if (entityMember.MemberType == MemberTypes.Property)
                    SetValueEntity(((PropertyInfo)member), (PropertyInfo)entityMember, entity, original,
                        excludeIdentifierValues);
            }

            return entity;
        }

        private static void SetValue<T, U>(FieldInfo dtoMember, FieldInfo entityMember, T entity, U dto)
            where T : class
            where U : class
        {
            object dtoValue = dtoMember.GetValue(dto);
            object entityValue = entityMember.GetValue(entity);

            // This is a reference comparison, so it returns early only for identical references or
            // two nulls, and boxed value types are always written.
            if (dtoValue == entityValue) return;

            entityMember.SetValue(entity, dtoMember.GetValue(dto));
        }

        private static void SetValue<T, U>(PropertyInfo dtoMember, PropertyInfo entityMember, T entity, U dto, bool excludeIdentifierValues = false)
            where T : class
            where U : class
        {
            if (!IsSettableProperty<T, U>(dtoMember, entityMember)) return;

            // A nested domain object is replaced by reference when the target property is marked
            // Clonable and the non-null source value fits its type. Otherwise it is merged member
            // by member into the object the target already holds.
            if (IsEntity(entityMember))
            {
                object[] attrs = entityMember.GetCustomAttributes(true);

                if (attrs.Any(x => x is ClonableAttribute) && dtoMember.GetValue(dto) != null && entityMember.PropertyType.IsAssignableFrom(dtoMember.GetValue(dto).GetType()))
                {
                    entityMember.SetValue(entity, dtoMember.GetValue(dto));
                }
                else
                {
                    // Here both type arguments are inferred as object, so inside this call the
                    // assignability clauses of IsSettableProperty always pass. If the target's
                    // nested object is null, the call returns null and the property stays null. If
                    // the source's is null, the target keeps its own object.
                    var newObj = CopyPropertyValuesFromDto(entityMember.GetValue(entity), dtoMember.GetValue(dto), excludeIdentifierValues);
                    entityMember.SetValue(entity, newObj);
                }
            }
            else
            {
                entityMember.SetValue(entity, dtoMember.GetValue(dto));
            }
        }

        /// <summary>
        /// Follows the same steps as the DTO property path, but checks with
        /// IsSettableEntityProperty and recurses through CopyPropertyValuesEntityFromEntity.
        /// </summary>
        private static void SetValueEntity<T, U>(PropertyInfo dtoMember, PropertyInfo entityMember, T entity, U dto, bool excludeIdentifierValues = false)
            where T : class
            where U : class
        {
            if (!IsSettableEntityProperty<T, U>(dtoMember, entityMember)) return;

            if (IsEntity(entityMember))
            {
                object[] attrs = entityMember.GetCustomAttributes(true);

                if (attrs.Any(x => x is ClonableAttribute) && dtoMember.GetValue(dto) != null && entityMember.PropertyType.IsAssignableFrom(dtoMember.GetValue(dto).GetType()))
                {
                    entityMember.SetValue(entity, dtoMember.GetValue(dto));
                }
                else
                {
                    var newObj = CopyPropertyValuesEntityFromEntity(entityMember.GetValue(entity), dtoMember.GetValue(dto), excludeIdentifierValues);
                    entityMember.SetValue(entity, newObj);
                }
            }
            else
            {
                entityMember.SetValue(entity, dtoMember.GetValue(dto));
            }
        }

        private static IList<MemberInfo> GetFieldsAndProperties<T>(T obj)
            where T : class
        {
            Type type = obj.GetType();
            // Members come from the runtime type, so members declared only on a derived class are
            // included, and fields are listed before properties.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)).ToList();
        }

        /// <summary>
        /// Checks for: correct setting of property, exclusion of dto nested properties that are not domain object,
        /// exclusion of collections that are not of domain types
        /// </summary>
        private static bool IsSettableProperty<T, U>(PropertyInfo dtoMember, PropertyInfo entityMember)
            where T : class
            where U : class
        {
            // A source property whose name contains Dto is never copied, whatever its type.
            if (!entityMember.CanWrite || dtoMember.Name.Contains("Dto"))
                return false;

            // When TEntity is not assignable from TDto, as when a DTO is copied into an entity, a
            // source property typed as a BaseDto or BaseObject subclass is skipped. When the types
            // are related, this clause and the collection clause below pass.
            if (!typeof(T).IsAssignableFrom(typeof(U)) && (dtoMember.PropertyType.IsSubclassOf(typeof(BaseDto)) || dtoMember.PropertyType.IsSubclassOf(typeof(BaseObject))))
                return false;

            if (dtoMember.PropertyType != typeof(string) && dtoMember.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)) && !typeof(T).IsAssignableFrom(typeof(U)))
                return false;

            // A property whose type implements IEnumerable of BaseObject or of a subclass, such as
            // a List of a domain class, is skipped in every case.
            if (dtoMember.PropertyType.GetInterfaces().ToList().Exists(x => x != typeof(IEnumerable) && typeof(IEnumerable<BaseObject>).IsAssignableFrom(x)))
                return false;

            return true;
        }

        /// <summary>
        /// Applies the same checks as IsSettableProperty except the Dto name and BaseDto checks.
        /// </summary>
        private static bool IsSettableEntityProperty<T, U>(PropertyInfo dtoMember, PropertyInfo entityMember)
            where T : class
            where U : class
        {
            if (!entityMember.CanWrite)
                return false;

            if (!typeof(T).IsAssignableFrom(typeof(U)) && (dtoMember.PropertyType.IsSubclassOf(typeof(BaseObject))))
                return false;

            if (dtoMember.PropertyType != typeof(string) && dtoMember.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)) && !typeof(T).IsAssignableFrom(typeof(U)))
                return false;

            if (dtoMember.PropertyType.GetInterfaces().ToList().Exists(x => x != typeof(IEnumerable) && typeof(IEnumerable<BaseObject>).IsAssignableFrom(x)))
                return false;

            return true;
        }

        /// <summary>
        /// Clonable takes priority over DomainSignature, and a member with neither attribute counts
        /// as clonable.
        /// </summary>
        private static bool IsClonable(MemberInfo property)
        {
            if (property.GetCustomAttributes(typeof(ClonableAttribute), false).Any())
                return true;

            if (property.GetCustomAttributes(typeof(DomainSignatureAttribute), false).Any())
                return false;

            return true;
        }

        private static bool IsEntity(PropertyInfo property)
        {

            return property.PropertyType.IsSubclassOf(typeof(BaseObject));
        }

        /// <summary>
        /// Each source item gets a new instance from entityConstructor, filled by
        /// CopyPropertyValuesFromDto with excludeId, which defaults to true so identifiers and
        /// versions are not carried over. A null source item leaves that instance as constructed.
        /// </summary>
        public static void CloneList<T, TEntitySource>(IList<T> source, Func<T> entityConstructor, Func<T, TEntitySource> addEntityMethod, bool excludeId = true, Action<T, T> toExecuteOnEachLoop = null)
                where T : class
                where TEntitySource : class
        {
            foreach (T domainObject in source)
            {
                T entity = entityConstructor();

                entity = CopyPropertyValuesFromDto(entity, domainObject, excludeId);

                // The callback gets the source item first and the copy second, after copying and
                // before the copy is handed on.
                if (toExecuteOnEachLoop != null)
                {
                    toExecuteOnEachLoop(domainObject, entity);
                }

                // The value returned by addEntityMethod is discarded.
                addEntityMethod(entity);
            }
        }
    }
}
