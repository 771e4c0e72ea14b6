using System;
using System.IO;

namespace Ralrolio.Core.Infraestructure.File
{
    /// <summary>
    /// Guarda ficheros en el almacén establecido, cada uno con un Guid nuevo por nombre.
    /// </summary>
    public static class FileManager
    {
        private static IStoreKeeper storeKeeper;

        public static void SetStoreKeeper(IStoreKeeper keeper)
        {
            storeKeeper = keeper;
        }

        public static Guid AddFile(Stream content, string extension)
        {
            var guid = Guid.NewGuid();
            storeKeeper.Store(guid, content, extension);
            return guid;
        }
    }
}
