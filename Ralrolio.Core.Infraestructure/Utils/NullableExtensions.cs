namespace Ralrolio.Core.Infraestructure.Utils
{
    public static class NullableExtensions
    {
        /// <summary>
        /// Null cuando no hay valor o el valor es el de por defecto del tipo (una fecha sin
        /// asignar, por ejemplo).
        /// </summary>
        public static T? ValueOrNull<T>(this T? value) where T : struct
        {
            return value.HasValue && !value.Value.Equals(default(T)) ? value : null;
        }
    }
}
