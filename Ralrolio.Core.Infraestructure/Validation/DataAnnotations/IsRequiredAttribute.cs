using System.ComponentModel.DataAnnotations;

namespace Ralrolio.Core.Infraestructure.Validation.DataAnnotations
{
    /// <summary>
    /// El valor es obligatorio: ni null ni una cadena vacía o de espacios.
    /// </summary>
    public class IsRequiredAttribute : RequiredAttribute
    {
    }
}
