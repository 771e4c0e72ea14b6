using System;
using System.IO;

namespace Ralrolio.Core.Infraestructure.File
{
    /// <summary>
    /// Almacén de los ficheros que guarda FileManager.
    /// </summary>
    public interface IStoreKeeper
    {
        void Store(Guid guid, Stream content, string extension);
    }
}
