using System;

namespace Ralrolio.Core.Infraestructure.Utils.Threading
{
    /// <summary>
    /// Hilo de la interfaz de usuario, que la aplicación de escritorio registra en el contenedor.
    /// </summary>
    public interface IDispatcher
    {
        bool ExistSystemWindowsApplicationCurrent();
        void Invoke(Action action);
    }
}
