/*
 * Logging contract; LoggerManager's trace logger formats Debug arguments with string.Format.
 */
namespace Ralrolio.Core.Infraestructure.CrossCutting.Logging
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Info(string message);
    }
}
