using System;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Scope
{
    /// <summary>
    /// Marca un método que solo lee del contexto de datos.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ReadOnlyScopedAttribute : Attribute
    {
    }
}
