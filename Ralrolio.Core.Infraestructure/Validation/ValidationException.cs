using System;

namespace Ralrolio.Core.Infraestructure.Validation
{
    /// <summary>
    /// Se lanza al guardar una entidad que no es válida; el mensaje lista sus errores.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
