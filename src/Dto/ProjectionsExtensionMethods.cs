using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using AutoMapper;
using Ralrolio.Core.Infraestructure.Utils;
using Unity;

namespace Ralrolio.Core.Application.Dto
{
    /// <summary>
    /// Extension methods that copy entities into display objects through the type adapter, and that
    /// move entities into and out of DataTables by matching public property names.
    /// </summary>
    public static class ProjectionsExtensionMethods
    {
        #region Atributos

        static ITypeAdapter typeAdapter;

        #endregion

        #region Propiedades

        /// <summary>
        /// The adapter is resolved from the container on first use and then cached for the life of
        /// the process. The check is not locked, so concurrent first calls can each resolve an
        /// instance before one of them is kept.
        /// </summary>
        private static ITypeAdapter TypeAdapter
        {
            get
            {
                if (typeAdapter == null)
                    typeAdapter = ContainerBootstrapper.Container.Resolve<ITypeAdapter>();

                return typeAdapter;
            }
        }

        #endregion

        #region Proyecciones

        /// <summary>
        /// Proyecta o vuelca el contenido de una entidad en una estructura (objeto) visual adecuada para la interfaz de usuario con los campos deseados.
        /// </summary>
        /// <param name="item">La entidad con los datos</param>
        /// <returns>Entidad generica proyectada</returns>
        public static TProjection ProjectedAs<TProjection>(this BaseObject item) where TProjection : class, new()
        {
            return item.ProjectedAs<TProjection>(TypeAdapter);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de una entidad en una estructura (objeto) visual adecuada para la interfaz de usuario con los campos deseados.
        /// </summary>
        /// <param name="item">La entidad con los datos</param>
        /// <param name="adapter">El adaptador</param>
        /// <returns>Entidad generica proyectada</returns>
        public static TProjection ProjectedAs<TProjection>(this BaseObject item, ITypeAdapter adapter) where TProjection : class, new()
        {
            return adapter.Adapt<TProjection>(item);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de una entidad en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La entidad con los datos</param>
        /// <param name="target">El tipo a que se volcaran los datos</param>
        /// <returns>Objeto generico proyectado</returns>
        public static object ProjectedAs(this object item, Type target)
        {
            return item.ProjectedAs(target, TypeAdapter);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de una entidad en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La entidad con los datos</param>
        /// <param name="target">El tipo a que se volcaran los datos</param>
        /// <param name="adapter">El adaptador</param>
        /// <returns>Objeto generico proyectado</returns>
        public static object ProjectedAs(this object item, Type target, ITypeAdapter adapter)
        {
            return adapter.Adapt(target, item);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de una entidad en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La entidad con los datos</param>
        /// <param name="target">El tipo a que se volcaran los datos</param>
        /// <param name="repositoryFactory">Internamente se usa para recargar las propiedades null de la clase generica cuando es un ProxyCastle.\n
        /// El caso de referencia fue resuelto con un contexto nuevo.</param>
        /// <returns>Objeto generico proyectado</returns>
        public static object ProjectedAs(this object item, Type target, IRepositoryFactory repositoryFactory)
        {
            // Unlike the other overloads, this one always uses the container adapter, because the
            // repository factory takes the place of the adapter argument.
            return TypeAdapter.Adapt(target, item, repositoryFactory);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de varias entidades en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La colección de entidades con los datos</param>
        /// <returns>Colección de objetos genericos proyectados</returns>
        public static IList<TProjection> ProjectedAsCollection<TEntity, TProjection>(this IEnumerable<TEntity> items) where TEntity : BaseObject where TProjection : class, new()
        {
            return items.ProjectedAsCollection<TEntity, TProjection>(TypeAdapter);
        }

        /// <summary>
        /// Proyecta o vuelca el contenido de varias entidades en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La colección de entidades con los datos</param>
        /// <param name="adapter">El adaptador</param>
        /// <returns>Colección de objetos genericos proyectados</returns>
        public static IList<TProjection> ProjectedAsCollection<TEntity, TProjection>(this IEnumerable<TEntity> items, ITypeAdapter adapter) where TProjection : class, new()
        {
            // The sequence is mapped as a whole, so the result is a List<TProjection> with one
            // element per source element. An empty source gives an empty list.
            return adapter.Adapt<IEnumerable<TEntity>, List<TProjection>>(items);
        }
        
        /// <summary>
        /// Proyecta o vuelca el contenido de varias entidades en la estructura cuyo tipo se indica.
        /// </summary>
        /// <param name="item">La colección de entidades con los datos</param>
        /// <param name="adapter">El adaptador</param>
        /// <returns>Colección de objetos genericos proyectados</returns>
        public static IList<TProjection> ProjectedAsCollection<TEntity, TProjection>(this IQueryable<TEntity> items, ITypeAdapter adapter) where TEntity : BaseObject where TProjection : class, new()
        {
            // This goes through the adapter's queryable overload, so the query is only run when
            // ToList enumerates it.
            return (adapter.Adapt<TEntity, TProjection>(items)).ToList();
        }

        #endregion

        #region Conversiones

        #region A DataTable

        public static DataTable CopyToDataTable<T>(this T entity) where T : BaseObject
        {
            // A null entity gives a null table rather than an empty one, so callers must check for
            // null.
            if (entity == null)
                return null;

            // The table is named after the runtime type, so a derived or proxy type gives its own
            // name rather than that of T.
            var dt = new DataTable(entity.GetType().Name);
            var dr = CopyToDataRow(entity, dt);

            dt.Rows.Add(dr);

            return dt;
        }

        // Convierte en DataRow la proyección de un objeto (BaseObject)
        private static DataRow CopyToDataRow<T>(T entity, DataTable dt) where T : BaseObject
        {
            var row = dt.NewRow();
            // Fields are collected here as well, but only properties become columns. Public fields
            // are skipped by the member type check.
            var lstFieldsAndProperties = GetFieldsAndProperties(entity);

            foreach (var fieldOrProperty in lstFieldsAndProperties)
            {
                if (fieldOrProperty.MemberType == MemberTypes.Property)
                {
                    var info = (PropertyInfo)fieldOrProperty;

                    // Agregar la columna a la tabla si no existe
                    if (!dt.Columns.Contains(fieldOrProperty.Name))
                    {
                        // DataColumn cannot take a Nullable<T> type, so int? becomes an int
                        // column. Null values are then stored as DBNull.
                        var column = new DataColumn(fieldOrProperty.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType);
                        dt.Columns.Add(column);
                    }

                    // The getter is called twice when the value is not null, so a property with
                    // side effects runs twice.
                    if (info.GetValue(entity) != null)
                        row[fieldOrProperty.Name] = info.GetValue(entity);
                    else
                        row[fieldOrProperty.Name] = DBNull.Value;
                }
            }

            return row;
        }

        // Convierte en DataTable la proyección de una colección de objetos
        public static DataTable CopyToDataTable<TEntity, TProjection>(this IEnumerable<TEntity> entities, Action<TEntity, TProjection> toExecuteAction = null) where TEntity : BaseObject where TProjection : BaseObject
        {
            // Both null and empty input give null, not an empty table. Count() may enumerate the
            // source an extra time before the loop.
            if (entities == null || entities.Count() == 0)
                return null;

            var dt = new DataTable(typeof(TProjection).Name);
            foreach (var entity in entities)
            {
                // This uses the static AutoMapper Mapper, not the cached type adapter, so it
                // depends on the global AutoMapper configuration having been set up.
                var projection = Mapper.Map<TProjection>(entity);
                // Entities that map to null are skipped, so the table can have fewer rows than the
                // input.
                if (projection != null)
                {
                    // The action runs after mapping and before the row is copied, so changes it
                    // makes to the projection appear in the table.
                    if (toExecuteAction != null)
                        toExecuteAction(entity, projection);

                    var dr = CopyToDataRow(projection, dt);
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        // Obtiene los campos y propiedades de una clase generica
        private static IList<MemberInfo> GetFieldsAndProperties<T>(T obj) where T : class
        {
            var objType = obj.GetType();
            // Only public instance members are read. Fields come before properties in the returned
            // list.
            return ((IEnumerable<MemberInfo>)objType.GetFields(BindingFlags.Public | BindingFlags.Instance)).Concat(objType.GetProperties(BindingFlags.Public | BindingFlags.Instance)).ToList();
        }

        #endregion

        #region A List Entity

        public static T ToEntity<T>(this DataRow dr) where T : BaseObject, new()
        {
            // A null row gives default(T), which is null because T is a reference type.
            if (dr == null)
                return default(T);

            var instance = new T();
            var lstFieldsAndProperties = GetFieldsAndProperties(instance);

            // Columns with no matching public member are ignored, and members with no column keep
            // the values set by the constructor.
            foreach (DataColumn dc in dr.Table.Columns)
            {
                Predicate<MemberInfo> predicate = x => x.Name == dc.ColumnName;
                // A new list is copied twice for every column. Name matching is case-sensitive.
                if (!lstFieldsAndProperties.ToList().Exists(predicate))
                    continue;
                
                var fieldOrProperty = lstFieldsAndProperties.ToList().Find(predicate);
                if (fieldOrProperty == null)
                    continue;

                if (fieldOrProperty.MemberType == MemberTypes.Property)
                {
                    var info = (PropertyInfo)fieldOrProperty;
                    var value = dr[dc.ColumnName];
                    // DBNull values are never assigned, because DBNull is not assignable to the
                    // property types. A value is set only when its runtime type is assignable, so
                    // an int column does not fill a long property and no conversion is attempted.
                    if (value != null && info.PropertyType.IsAssignableFrom(value.GetType()))
                        info.SetValue(instance, value);
                }
            }

            return instance;
        }

        public static IList<T> ToListEntities<T>(this DataTable dt) where T : BaseObject, new()
        {
            if (dt == null)
                return null;

            IList<T> lst = new List<T>();

            foreach (DataRow dr in dt.Rows)
            {
                var item = dr.ToEntity<T>();
                // ToEntity returns null only for a null row, so in practice every row becomes an
                // item.
                if (item != null)
                    lst.Add(item);
            }

            return lst;
        }

        #endregion

        #endregion
    }
}
