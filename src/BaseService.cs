using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using Ralrolio.Core.Infraestructure.Utils;
using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Infraestructure.Validation;

namespace Ralrolio.Core.Application
{
    /// <summary>
    /// Implementa un servicio base de manera GENERICA sin la restricción del tipo EntityDto
    /// </summary>
    public abstract class BaseService<TEntity, TDto, TListDto> : IBaseService<TDto, TListDto>, ITransientDependency, IDbContextScoped
        where TEntity : Entity
        where TDto : BaseDto, new()
        where TListDto : BaseDto, new()
    {
        #region Atributos

        /// <summary>
        /// The fields back the protected properties below so that subclasses and
        /// WithRepositoryFactory can replace the dependencies.
        /// </summary>
        private IAuthorizationManager authorizationManager;
        private ITypeAdapter typeAdapter;
        private IRepositoryFactory repositoryFactory;
        private IEntityDuplicateChecker duplicateChecker;
        /// <summary>
        /// This holds the last entity saved by InternalSaveOrUpdate. The service is transient, so
        /// the value only lives as long as this instance.
        /// </summary>
        private TEntity entity;

        /// <summary>
        /// Registro de trazas del servicio
        /// </summary>
        protected static readonly ILogger Log = LoggerManager.GetLogger<TEntity>();
        #endregion

        #region Constructor

        /// <param name="repositoryFactory"></param>
        /// <param name="typeAdapter"></param>
        /// <param name="authorizationManager"></param>
        /// <param name="duplicateChecker"></param>
        public BaseService(IRepositoryFactory repositoryFactory, ITypeAdapter typeAdapter, IAuthorizationManager authorizationManager, IEntityDuplicateChecker duplicateChecker)
        {
            RepositoryFactory = repositoryFactory;
            TypeAdapter = typeAdapter;
            AuthorizationManager = authorizationManager;
            DuplicateChecker = duplicateChecker;
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Propiedad para manejar el gestor de permisos
        /// </summary>
        protected IAuthorizationManager AuthorizationManager { get { return authorizationManager; } set { authorizationManager = value; } }
        /// <summary>
        /// Propiedad para manejar el transformador de entidades a modelos de proyección (DTO)
        /// </summary>
        protected ITypeAdapter TypeAdapter { get { return typeAdapter; } set { typeAdapter = value; } }
        /// <summary>
        /// Propiedad para manejar el repositorio de datos
        /// </summary>
        protected IRepositoryFactory RepositoryFactory { get { return repositoryFactory; } set { repositoryFactory = value; } }
        /// <summary>
        /// Propiedad para analizar la duplicidad de entidades mediante su repositorio
        /// </summary>
        protected IEntityDuplicateChecker DuplicateChecker { get { return duplicateChecker; } set { duplicateChecker = value; } }
        /// <summary>
        ///  Carga las entidades a las que se hace referencia mediante expresiones lambda
        /// </summary>
        protected virtual IList<Expression<Func<TEntity, object>>> RelatedProperties { get { return new List<Expression<Func<TEntity, object>>>(); } }
        /// <summary>
        /// Obtiene una entidad que se ha quedado en memoria durante la ejecución del CRUD
        /// </summary>
        public TEntity Entity { get { return entity; } set { entity = value; } }
        #endregion

        /// <summary>
        /// Controla los accesos por clase de permiso
        /// Debe sobreescribirse y establecer la relacion entre roles y permisos en cada servicio
        /// </summary>
        protected virtual string CrudPermission { get { return string.Empty; } }
        /// <summary>
        /// Controla los accesos por clase de permiso
        /// Debe sobreescribirse y establecer la relacion entre roles y permisos en cada servicio
        /// </summary>
        protected virtual string ReadPermission { get { return string.Empty; } }

        /// <summary>
        /// Lanza una excepción de control de acceso por roles si el usuario no tiene autorizado la clase de permiso
        /// </summary>
        /// <param name="permission"></param>
        protected void CheckPermission(string permission, string operation)
        {
            // Empty or null permission names skip authorization entirely. This is what the default
            // properties return.
            if (string.IsNullOrEmpty(permission))
                return;

            // The exception carries the entity type name, the operation and the permission that
            // was denied, so the caller can report which check failed.
            if (!AuthorizationManager.HasPermission(permission))
                throw new UnauthorizedException()
                .WithEntityType(typeof(TEntity).Name)
                .WithOperationtype(operation)
                .WithViolatedPermission(permission);
        }

        #region Metodos CRUD
        /// <summary>
        /// Clona una entidad por id
        /// </summary>
        public abstract TDto Clone(int entityId);

        /// <summary>
        /// Obtiene una entidad a partir de su DTO
        /// </summary>
        public abstract TEntity EntityFromDto(TDto dto);

        /// <summary>
        /// Crea un DTO nuevo
        /// </summary>
        public abstract TDto NewDto();

        /// <summary>
        /// Obtiene una entidad por id
        /// </summary>
        public virtual TDto GetById(int entityId)
        {
            var entity = GetEntityById(entityId);

            // If the entity is not found, the adapter is called with whatever the repository
            // returned. What that gives for null is decided by the adapter.
            return entity.ProjectedAs<TDto>(TypeAdapter);
        }
        /// <summary>
        /// Obtiene una entidad por id
        /// </summary>
        protected TEntity GetEntityById(int entityId)
        {
            CheckPermission(ReadPermission, "GetById");

            // The related-property expressions are passed as eager loads, so the DTO mapping can
            // reach those references.
            var result = RepositoryFactory.GetById<TEntity>(entityId, RelatedProperties.ToArray());

            return result;
        }

        /// <summary>
        /// Obtiene todas las entidades
        /// </summary>
        public virtual IList<TListDto> GetAll()
        {
            // Passing null means no eager loads. This differs from GetById, which uses
            // RelatedProperties.
            return GetAll(null);
        }
        /// <summary>
        /// Obtiene todas las entidades
        /// </summary>
        protected virtual IList<TListDto> GetAll(IList<Expression<Func<TEntity, object>>> relatedProperties)
        {
            CheckPermission(ReadPermission, "GetAll");
            Expression<Func<TEntity, object>>[] relProperties = null;
            if (relatedProperties != null)
                relProperties = relatedProperties.ToArray();

            // The read-permission check above runs before the repository is queried, so an
            // unauthorized caller never reaches the data.
            var list = RepositoryFactory.GetAll<TEntity>(relProperties).ProjectedAsCollection<TEntity, TListDto>(TypeAdapter).ToList();

            return list;
        }

        /// <summary>
        /// Comprueba si existe alguna entidad duplica. En caso de existir una duplicidad, lanza una excepción.
        /// </summary>
        public void CheckDuplicateEntity(TDto dto)
        {
            CheckDuplicateEntity(EntityFromDto(dto));
        }

        /// <summary>
        /// Comprueba si existe alguna entidad duplica. En caso de existir una duplicidad, lanza una excepción.
        /// </summary>
        protected virtual void CheckDuplicateEntity(TEntity entity)
        {
            // The exception lists the names and values of the signature properties, for example
            // "Code, Year" and "A1, 2020", to show which key clashed.
            if (DuplicateChecker.DoesDuplicateExist(entity))
                throw new DuplicateException(
                    entity.ToString(),
                    string.Join(", ", entity.GetSignatureProperties().Select(x => x.Name)),
                    string.Join(", ", entity.GetSignaturePropertiesValues()));
        }

        /// <summary>
        /// Guarda una entidad por id
        /// </summary>
        public virtual TDto SaveOrUpdate(TDto dtoObject)
        {
            CheckPermission(CrudPermission, "SaveOrUpdate");
            var entity = EntityFromDto(dtoObject);

            // The permission is checked here before the DTO is converted, then checked again
            // inside InternalSaveOrUpdate, so EntityFromDto never runs for a caller who may not
            // write.
            return InternalSaveOrUpdate(entity).ProjectedAs<TDto>(TypeAdapter);
        }

        /// <summary>
        /// Guarda una entidad por id
        /// </summary>
        protected TEntity InternalSaveOrUpdate(TEntity entity, bool validar = true)
        {
            CheckPermission(CrudPermission, "SaveOrUpdate");

            // Validation comes before the duplicate check, so invalid data gives a
            // ValidationException even if it would also be a duplicate. Passing false skips only
            // validation. The duplicate check always runs.
            if (validar) Validate(entity);

            CheckDuplicateEntity(entity); // Lanza una DupplicateException si exite el registro
            // The duplicate check must come before persisting, because a thrown DuplicateException
            // stops the save.
            RepositoryFactory.SaveOrUpdate(entity);
            this.Entity = entity;

            return entity;
        }

        /// <summary>
        /// Borra una entidad por id
        /// </summary>
        public virtual void Delete(int entityId)
        {
            CheckPermission(CrudPermission, "Delete");
            // The hook runs after the permission check and before the repository delete, so an
            // override can throw to stop the deletion.
            BeforeDelete(entityId);
            RepositoryFactory.Delete<TEntity>(entityId);
        }

        /// <summary>
        /// Proceso a ejecutar antes de borrar una una entidad por id
        /// </summary>
        public virtual void BeforeDelete(int entityId)
        {
            return;
        }

        /// <summary>
        /// Transforma un dto a entidad y lo valida obtiendo TRUE si es valido. Si no es valido (devuelve FALSE) 
        /// lanza una excepción del tipo ValiationException con los errores encontrados.
        /// Debe ser llamada en el SaveOrUpdate de cada servicio antes de persistir una entidad.
        /// </summary>
        public bool Validate(TDto dto)
        {
            return Validate(EntityFromDto(dto));
        }

        /// <summary>
        /// Valida una entidad obteniendo TRUE si es valido. Si no es valido (devuelve FALSE) lanza una excepción 
        /// del tipo ValiationException con los errores encontrados.
        /// Debe ser llamada en el SaveOrUpdate de cada servicio antes de persistir una entidad.
        /// </summary>
        protected virtual bool Validate(TEntity entity)
        {
            var entityWithValidation = entity as ValidatableEntity;
            // Entities that are not ValidatableEntity are always considered valid. Validate() runs
            // a second time to build the message on failure.
            if (entityWithValidation != null && !entityWithValidation.Validate().IsValid)
            {
                throw new ValidationException(entityWithValidation.Validate().GetErrorsAsString());
            }
            // This method never returns false. Invalid entities throw instead.
            return true;
        }

        /// <summary>
        /// Obtiene una entidad a partir de un DTO
        /// </summary>
        protected TEntityType GetEntityFromDto<TEntityType, TDtoType>(TEntityType result, TDtoType dto)
            where TEntityType : Entity
            where TDtoType : BaseDto
        {
            // A null DTO returns null and ignores the passed-in entity.
            if (dto == null)
                return default(TEntityType);

            // Copiar las Referencias del DTO principal, que no siguen las convenciones especiales Id => Entity (ver debajo)
            result = GetEntityFromDto(result, dto.Id);
            // Copiar los Valores del DTO principal
            result = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto(result, dto);
            // With a non-zero id the repository copy replaces the passed-in instance. With id 0
            // the instance passed in is kept, so new entities must be created by the caller.
            return result;
        }

        /// <summary>
        /// Obtiene una entidad a partir de un DTO
        /// </summary>
        protected TEntityType GetEntityFromDto<TEntityType>(int dtoId) where TEntityType : Entity
        {
            var result = default(TEntityType);

            // Id 0 marks an unsaved DTO, so no lookup is made and the result is null.
            if (dtoId != 0)
            {
                result = RepositoryFactory.GetById<TEntityType>(dtoId);
            }
            return result;
        }
        /// <summary>
        /// Obtiene una entidad a partir de un DTO
        /// </summary>
        protected TEntityType GetEntityFromDto<TEntityType>(TEntityType result, int dtoId) where TEntityType : Entity
        {
            if (dtoId != 0)
            {
                result = RepositoryFactory.GetById<TEntityType>(dtoId);
            }
            return result;
        }

        /// <summary>
        /// A partir de una colección de entidades y una colección de DTOs, rellena la colección de entidades
        /// Añade una entidad del colección DTO a la colección de entidades pasada (si no existia ningun registro, creaba la colección)
        /// <param name="entities"></param>
        /// </summary>
        protected void EntitiesFromDtos<TEntityList, TDtoList, T2>(
            IList<TEntityList> entities, IList<TDtoList> dtos,
            Func<TEntityList> entityConstructor, Func<TEntityList, T2> addEntityMethod, bool useRemovedPhysical = false)
            where TEntityList : Entity
            where TDtoList : BaseDto
            where T2 : Entity
        {
            EntitiesFromDtos(entities, dtos, entityConstructor, addEntityMethod, null, useRemovedPhysical: useRemovedPhysical);
        }

        /// <summary>
        /// A partir de una colección de entidades y una colección de DTOs, rellena la colección de entidades
        /// <param name="entities"></param>
        /// </summary>
        protected void EntitiesFromDtos<TEntityList, TDtoList, T2>(
            IList<TEntityList> entities, IList<TDtoList> dtos,
            Func<TEntityList> entityConstructor, Func<TEntityList, T2> addEntityMethod, Action<TEntityList, TDtoList> toExecuteOnEachLoop,
            bool useAddedRemovedFlags = false, Action<TEntityList, TDtoList> toExecuteBeforeAdd = null, bool useRemovedPhysical = false)
            where TEntityList : Entity
            where TDtoList : BaseDto
            where T2 : Entity
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            if (dtos == null)
                throw new ArgumentNullException("dtos");

            AddFromDtos(entities, dtos, entityConstructor, addEntityMethod, toExecuteOnEachLoop, useAddedRemovedFlags, toExecuteBeforeAdd);
            RemoveFromEntities(entities, dtos, useRemovedPhysical);
        }

        private void AddFromDtos<TEntityList, TDtoList, T2>(
            IList<TEntityList> entities, IList<TDtoList> dtos,
            Func<TEntityList> entityConstructor, Func<TEntityList, T2> addEntityMethod, Action<TEntityList, TDtoList> toExecuteOnEachLoop,
            bool useAddedRemovedFlags = false, Action<TEntityList, TDtoList> toExecuteBeforeAdd = null)
            where TEntityList : Entity
            where TDtoList : BaseDto
            where T2 : Entity
        {
            TEntityList entity;
            foreach (var dto in dtos)
            {
                // With the flags on, existing DTOs that are unchanged are skipped. Because they
                // stay in the DTO list, the removal step still keeps their entities.
                if (useAddedRemovedFlags && dto.IsNew == false && dto.IsAdded == false && dto.HasChangesWithAggregates == false)
                    continue;

                if (dto.IsNew)
                {
                    entity = CreateEntity(dto, entityConstructor);

                    if (toExecuteBeforeAdd != null)
                        toExecuteBeforeAdd(entity, dto);

                    addEntityMethod(entity);
                }
                else
                {
                    // Existing entities are matched by Id. If one is not in the collection, it is
                    // loaded and attached before the values are copied, so the collection holds
                    // the tracked instance.
                    entity = entities.FirstOrDefault(x => x.Id == dto.Id);
                    if (entity == null)
                    {
                        entity = RepositoryFactory.GetById<TEntityList>(dto.Id);

                        // Aquí hay que añadir el toExecute porque si no, entity se cargaba desde el repositorio después de haberlo transformado
                        if (toExecuteBeforeAdd != null)
                            toExecuteBeforeAdd(entity, dto);

                        addEntityMethod(entity);
                    }

                    entity = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto(entity, dto);
                    // IndexOf finds the entity just attached or matched. The replicator may return
                    // a different instance, and this writes it back into the same position.
                    entities[entities.IndexOf(entity)] = entity;
                }
                if (toExecuteOnEachLoop != null)
                {
                    toExecuteOnEachLoop(entity, dto);
                }
            }
        }
        
        /// <summary>
        /// New items require a constructor. Without one, any DTO marked as new throws.
        /// </summary>
        private static TEntityList CreateEntity<TEntityList, TDtoList>(TDtoList dto, Func<TEntityList> entityConstructor) where TEntityList : Entity where TDtoList : BaseDto
        {
            if (entityConstructor == null)
                throw new InvalidOperationException("Cannot create entities of type {0}".Format(typeof(TEntityList)));

            var entity = entityConstructor();
            entity = DtoEntityPropertyReplicator.CopyPropertyValuesFromDto(entity, dto);

            return entity;
        }

        /// <summary>
        /// This runs after AddFromDtos, so newly added entities are compared too. New ones whose Id
        /// is still 0 survive only if some DTO also has Id 0.
        /// </summary>
        private void RemoveFromEntities<TEntityList, TDtoList>(IList<TEntityList> entities, IList<TDtoList> dtos, bool useRemovedPhysical = false)
            where TEntityList : Entity
            where TDtoList : BaseDto
        {
            // Borrar las entidades de la colección de entidades que no estén en la colección de DTOs
            var toDelete = new List<TEntityList>();
            foreach (var entity in entities)
            {
                // Any entity whose Id is missing from the DTO list is removed. An empty DTO list
                // therefore removes every entity.
                if (dtos.ToList().Exists(x=>x.Id == entity.Id) == false) toDelete.Add(entity);
            }

            // Physical deletion goes through the repository but leaves the entities in the
            // in-memory collection. Otherwise they are only removed from the collection, and the
            // storage result depends on the mapping.
            if (useRemovedPhysical)
                // Borrado físico de BD
                RepositoryFactory.DeleteRange(toDelete.ToList());
            else
                // Borrado de colección en memoria: físico si es un parent aggregate, en caso de ser un child aggregate puede borrar físico o lógico
                // Borramos entities por si no se ha borrado físicamente
                toDelete.ToList().ForEach(x => entities.Remove(x)); // Opción B (LINQ, fácil)
        }

        /// <summary>
        /// A partir de una colección de entidades clonar los datos de la fuente.
        /// Comentarios sobre el borrado: https://social.msdn.microsoft.com/Forums/sqlserver/en-US/2bc73e06-14f3-45e1-bdf6-8f2c4eb73823/difference-between-between-remove-and-delete-object?forum=linqtosql
        /// <param name="entities">Colección que se quiere rellenar con los datos clonados</param>
        /// <param name="entityConstructor">Clase de la entidad que tendrá los datos clonados</param>
        /// <param name="addEntityMethod">Método que añade una entidad duplicada a la colección</param>
        /// <param name="excludeId">Indica si se realiza un return del clon shallow</param>
        /// <param name="toExecuteOnEachLoop">Exclusivo para clonado en cascada</param>
        /// </summary>
        protected void CloneList<T, TEntitySource>(IList<T> source, Func<T> entityConstructor, Func<T, TEntitySource> addEntityMethod, bool excludeId = true, Action<T,T> toExecuteOnEachLoop = null)
            where T : Entity
            where TEntitySource : Entity
        {
            // The copying is delegated to the replicator. With excludeId true the clones are meant
            // to be stored as new records.
            DtoEntityPropertyReplicator.CloneList(source, entityConstructor, addEntityMethod, excludeId, toExecuteOnEachLoop);
        }
        #endregion
        /// <summary>
        /// Indica el primer Id de una entidad
        /// </summary>
        public int GetFirstId()
        {
            return RepositoryFactory.GetFirstId<TEntity>();
        }

        /// <summary>
        /// Actualiza el repositorio del servicio
        /// </summary>
        public void WithRepositoryFactory(IRepositoryFactory repositoryFactory)
        {
            // The repository factory is swapped for this service instance only, for example so it
            // can share another service's context.
            this.RepositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Devuelve la referencia actualizada o null en caso de que en el DTO aparezcla una referencia nula
        /// </summary>
        /// <typeparam name="TEntityOrigen">Debe ser una de las entidades que llaman al método</typeparam>
        /// <typeparam name="TDtoOrigen">Debe ser una de las entidades que llaman al método</typeparam>
        /// <typeparam name="TProperty">La propiedad a actualizar</typeparam>
        /// <param name="entity">La entidad</param>
        /// <param name="dto">El dto</param>
        /// <param name="property">La propiedad de la entidad, que ya debe ser la referencia cargada</param>
        /// <returns></returns>
        public TProperty CopyReference<TEntityOrigen, TDtoOrigen, TProperty>(TEntityOrigen entity, TDtoOrigen dto, string property)
            where TEntityOrigen : Entity
            where TDtoOrigen: BaseDto
            where TProperty : Entity
        {
            var oDto = dto.GetType().GetProperty(property).GetValue(dto);
            var oEntity = entity.GetType().GetProperty(property).GetValue(entity);

            // A null DTO reference clears the reference. A matching Id or Id 0 keeps the entity's
            // current object, and any other Id loads it from the repository. For example, with a
            // DTO Id of 5 and an entity Id of 3, entity 5 is fetched. The property must exist with
            // the same name on both types.
            return oDto == null ? default(TProperty) : ((oEntity != null && ((BaseDto)oDto).Id == ((Entity) oEntity).Id) || ((BaseDto)oDto).Id == 0) ? (TProperty)oEntity : RepositoryFactory.GetById<TProperty>(((BaseDto)oDto).Id);
        }
    }

    /// <summary>
    /// Implementa un servicio base de manera GENERICA
    /// </summary>
    public abstract class BaseService<TEntity, TDto>
        : BaseService<TEntity, TDto, TDto>
        where TEntity : Entity
        where TDto : BaseDto, new()
    {
        /// <summary>
        /// Carga un servicio base
        /// </summary>
        protected BaseService(IRepositoryFactory repositoryFactory, ITypeAdapter typeAdapter, IAuthorizationManager authorizationManager, IEntityDuplicateChecker duplicateChecker)
            : base(repositoryFactory, typeAdapter, authorizationManager, duplicateChecker)
        {

        }
    }
}
