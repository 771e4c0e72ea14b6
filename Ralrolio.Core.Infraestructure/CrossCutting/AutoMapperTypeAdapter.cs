/*
 * Implements ITypeAdapter over AutoMapper's static Mapper. The first constructor call scans
 * Ralrolio types for MapFrom attributes and creates one map from each attribute's source entity to
 * the type carrying it. The Adapt overloads then map objects or project queries through that
 * shared configuration, and the repository overload reloads a saved entity before mapping it.
 */
using System;
using System.Linq;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;

namespace Ralrolio.Core.Infraestructure.CrossCutting
{
    /// <summary>
    /// Adaptador de tipos sobre el Mapper estático de AutoMapper, que se configura una sola vez con
    /// un mapa de la entidad de cada atributo MapFrom al tipo que lo lleva.
    /// </summary>
    public class AutoMapperTypeAdapter : ITypeAdapter
    {
        /// <summary>
        /// Lock and flag make Mapper.Initialize run once per process, however many adapters are
        /// constructed.
        /// </summary>
        private static readonly object Sync = new object();
        private static bool initialized;

        public AutoMapperTypeAdapter()
        {
            lock (Sync)
            {
                if (initialized) return;

                Mapper.Initialize(cfg =>
                {
                    foreach (var type in ContainerBootstrapper.RalrolioTypes().Where(x => !x.ContainsGenericParameters))
                    {
                        // Inherit false: a DTO gets a map only from its own MapFrom, not from one
                        // declared on a base class.
                        foreach (MapFromAttribute mapFrom in type.GetCustomAttributes(typeof(MapFromAttribute), false))
                        {
                            cfg.CreateMap(mapFrom.SourceType, type);
                        }
                    }
                });
                initialized = true;
            }
        }

        public TTarget Adapt<TTarget>(object source)
        {
            return (TTarget)Adapt(typeof(TTarget), source);
        }

        public TTarget Adapt<TSource, TTarget>(TSource source)
        {
            return Mapper.Map<TSource, TTarget>(source);
        }

        public IQueryable<TTarget> Adapt<TSource, TTarget>(IQueryable<TSource> source)
        {
            return source.ProjectTo<TTarget>();
        }

        public object Adapt(Type targetType, object source)
        {
            // The map is looked up from the source's runtime type, so an entity passed as object
            // maps from its concrete class.
            return source == null ? null : Mapper.Map(source, source.GetType(), targetType);
        }

        public object Adapt(Type targetType, object source, IRepositoryFactory repositoryFactory)
        {
            var entity = source as Entity;
            // An Id of 0 marks an unsaved entity, which is mapped as given without a reload.
            if (entity != null && entity.Id != 0)
            {
                // GetById is generic, so it is closed over the runtime type and invoked by
                // reflection; the null fills the relatedProperties params array.
                var getById = typeof(IRepositoryFactory).GetMethod("GetById").MakeGenericMethod(source.GetType());
                // If no stored entity has that Id, the object passed in is mapped instead.
                source = getById.Invoke(repositoryFactory, new object[] { entity.Id, null }) ?? source;
            }

            return Adapt(targetType, source);
        }
    }
}
