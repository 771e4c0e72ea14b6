namespace Ralrolio.Core.Infraestructure.CrossCutting.Dependency
{
    /// <summary>
    /// Marca una clase de la que el contenedor guarda una sola instancia.
    /// </summary>
    public interface ILifetimeDependency
    {
    }
}
