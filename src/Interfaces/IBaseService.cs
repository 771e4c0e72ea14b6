/*
 * Declares the generic service contract for reading, cloning, saving, deleting and validating
 * DTOs, where the list DTO may differ from the detail DTO and the single-parameter form uses one
 * DTO for both. Reads, cloning, validation and duplicate checks carry ReadOnlyScoped, while
 * saving, deleting, creating a new DTO, GetFirstId and WithRepositoryFactory carry no scope
 * attribute.
 */
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using System.Collections.Generic;

namespace Ralrolio.Core.Application.Interfaces
{
    public interface IBaseService<TDto, TListDto> 
        : ITransientDependency
        , IDbContextScoped
        where TDto : BaseDto
        where TListDto : BaseDto
    {
        [ReadOnlyScoped]
        TDto GetById(int entityId);

        [ReadOnlyScoped]
        IList<TListDto> GetAll();

        [ReadOnlyScoped]
        TDto Clone(int id);

        TDto SaveOrUpdate(TDto dtoObject);
        void Delete(int entityId);
        void BeforeDelete(int entityId);
        TDto NewDto();

        [ReadOnlyScoped]
        bool Validate(TDto dto);

        [ReadOnlyScoped]
        void CheckDuplicateEntity(TDto dto);
        int GetFirstId();
        void WithRepositoryFactory(IRepositoryFactory repositoryFactory);
    }

    /// <summary>
    /// Servicio cuyo listado usa el mismo DTO que el detalle, como BaseService&lt;TEntity, TDto&gt;.
    /// </summary>
    public interface IBaseService<TDto> : IBaseService<TDto, TDto>
        where TDto : BaseDto
    {
    }

}
