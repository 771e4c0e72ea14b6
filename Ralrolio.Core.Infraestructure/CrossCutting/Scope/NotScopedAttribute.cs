using System;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Scope
{
    /// <summary>
    /// Marca un método que se ejecuta fuera del contexto de datos.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NotScopedAttribute : Attribute
    {
    }
}
