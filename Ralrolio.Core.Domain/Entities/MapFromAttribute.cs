using System;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Indica la entidad de la que se proyecta el tipo que lleva el atributo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MapFromAttribute : Attribute
    {
        public MapFromAttribute(Type sourceType)
        {
            SourceType = sourceType;
        }

        public Type SourceType { get; private set; }
    }
}
