using System.Collections.Generic;
using System.Net.Http;

namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// Valores de la aplicación que comparten todas las capas.
    /// </summary>
    public static class VariablesAccesibles
    {
        /// <summary>
        /// Cliente con la dirección base del servidor REST que usan los clientes de servicio.
        /// </summary>
        public static HttpClient Client { get; set; }

        /// <summary>
        /// Tablas cuyas auditorías no se devuelven nunca.
        /// </summary>
        public static IList<string> TablasExcluidas { get; set; } = new List<string>();

        /// <summary>
        /// Los DTO marcados con MapFrom se crean sin notificar y el seguimiento de cambios se activa
        /// en segundo plano.
        /// </summary>
        public static bool PerformanceImprovement { get; set; }
    }
}
