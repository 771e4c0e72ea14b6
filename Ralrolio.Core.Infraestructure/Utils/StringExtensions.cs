/*
 * Formats with the current culture, so 1.5 prints as "1,5" under a Spanish culture.
 */
using System.Globalization;

namespace Ralrolio.Core.Infraestructure.Utils
{
    public static class StringExtensions
    {
        public static string Format(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
