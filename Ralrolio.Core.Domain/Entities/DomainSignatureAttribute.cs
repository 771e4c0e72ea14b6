using System;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Marca una propiedad como parte de la signatura de la entidad.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainSignatureAttribute : Attribute
    {
    }
}
