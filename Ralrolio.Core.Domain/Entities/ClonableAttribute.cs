using System;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Marca una propiedad que se copia al clonar aunque forme parte de la signatura.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ClonableAttribute : Attribute
    {
    }
}
