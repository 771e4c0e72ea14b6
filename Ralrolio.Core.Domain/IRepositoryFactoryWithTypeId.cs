namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// Repositorio de entidades cuyo identificador es de tipo TTypeId.
    /// </summary>
    public interface IRepositoryFactoryWithTypeId<TTypeId>
    {
    }
}
