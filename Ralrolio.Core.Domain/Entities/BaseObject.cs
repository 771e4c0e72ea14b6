namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Base de todos los objetos de dominio.
    /// </summary>
    public abstract class BaseObject
    {
    }
}
