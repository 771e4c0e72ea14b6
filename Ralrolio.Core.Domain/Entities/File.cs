/*
 * Entity holding a Guid, a byte array in Data, and strings Nombre and Ruta.
 */
using System;

namespace Ralrolio.Core.Domain.Entities
{
    public class File : Entity
    {
        public Guid Guid { get; set; }
        public string Nombre { get; set; }
        public byte[] Data { get; set; }
        public string Ruta { get; set; }
    }
}
