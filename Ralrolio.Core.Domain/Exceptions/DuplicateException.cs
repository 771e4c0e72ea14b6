using System;

namespace Ralrolio.Core.Domain.Exceptions
{
    /// <summary>
    /// Se lanza al guardar una entidad cuya signatura ya tiene otra entidad guardada.
    /// </summary>
    public class DuplicateException : Exception
    {
        public DuplicateException(string entity, string properties, string values)
            : base($"{entity} duplicates a stored record: {properties} = {values}.")
        {
        }
    }
}
