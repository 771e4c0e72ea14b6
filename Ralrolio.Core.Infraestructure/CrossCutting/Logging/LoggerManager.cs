using System.Diagnostics;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Logging
{
    /// <summary>
    /// Da registros de trazas que escriben en los listeners de System.Diagnostics.Trace, con el tipo
    /// como categoría.
    /// </summary>
    public static class LoggerManager
    {
        public static ILogger GetLogger<T>()
        {
            return new TraceLogger(typeof(T).FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string category;

            public TraceLogger(string category)
            {
                this.category = category;
            }

            public void Debug(string format, params object[] args)
            {
                Trace.WriteLine("DEBUG " + string.Format(format, args), category);
            }

            public void Info(string message)
            {
                Trace.WriteLine("INFO " + message, category);
            }
        }
    }
}
