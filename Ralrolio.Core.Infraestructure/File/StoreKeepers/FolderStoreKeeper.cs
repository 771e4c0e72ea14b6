/*
 * Stores each file as a new file in the configured folder, named from the Guid and extension.
 */
using System;
using System.IO;

namespace Ralrolio.Core.Infraestructure.File.StoreKeepers
{
    /// <summary>
    /// Guarda cada fichero en una carpeta como &lt;guid&gt;.&lt;extensión&gt;.
    /// </summary>
    public class FolderStoreKeeper : IStoreKeeper
    {
        private readonly string folder;

        public FolderStoreKeeper(string folder)
        {
            this.folder = folder;
        }

        public void Store(Guid guid, Stream content, string extension)
        {
            // FileMode.CreateNew throws if that file already exists; the folder must already
            // exist.
            using (var target = new FileStream(Path.Combine(folder, guid + "." + extension), FileMode.CreateNew))
            {
                // Copies from the stream's current position to its end.
                content.CopyTo(target);
            }
        }
    }
}
