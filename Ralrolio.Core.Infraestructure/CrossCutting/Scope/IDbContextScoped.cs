namespace Ralrolio.Core.Infraestructure.CrossCutting.Scope
{
    /// <summary>
    /// Marca un servicio cuyas llamadas se ejecutan dentro de un contexto de datos.
    /// </summary>
    public interface IDbContextScoped
    {
    }
}
