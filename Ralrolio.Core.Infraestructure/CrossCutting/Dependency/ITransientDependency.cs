namespace Ralrolio.Core.Infraestructure.CrossCutting.Dependency
{
    /// <summary>
    /// Marca una clase que el contenedor registra bajo sus interfaces y crea nueva en cada resolución.
    /// </summary>
    public interface ITransientDependency
    {
    }
}
