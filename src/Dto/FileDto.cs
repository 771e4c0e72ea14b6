/*
 * Holds a file's Guid, name, bytes and path, mapped from File.
 */
using System;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;

namespace Ralrolio.Core.Application.Dto
{
    /// <summary>
    /// Este dto solo tiene como proposito ser un puente entre la capa de aplicacion y la capa de presentacion.
    /// </summary>

    [MapFrom(typeof(File))]
    public class FileDto : BaseDto
    {
        private string nombre;
        private byte[] data;
        private string ruta;
        /// <summary>
        /// Guid and Data are set without notifying, so with tracking on, replacing them leaves
        /// HasChanges and Validate untouched; Nombre and Ruta notify on every assignment, even of
        /// the same value.
        /// </summary>
        public Guid Guid { get; set; }
        public string Nombre
        {
            get
            {
                return nombre;
            }
            set
            {
                nombre = value;
                NotifyOfPropertyChange("Nombre");
            }
        }
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                // The array reference is stored as given, so later edits by the caller to its
                // bytes show through Data.
                data = value;
            }
        }
        public string Ruta
        {
            get
            {
                return ruta;
            }
            set
            {
                ruta = value;
                NotifyOfPropertyChange("Ruta");
            }
        }
    }
}
