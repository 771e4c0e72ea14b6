namespace Ralrolio.Core.Domain.Entities.Security
{
    /// <summary>
    /// Marca un usuario que puede identificarse en la aplicación.
    /// </summary>
    public interface IAuthenticatedUser
    {
    }
}
