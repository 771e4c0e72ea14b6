using System;

namespace Ralrolio.Core.Domain.Entities.Audit
{
    /// <summary>
    /// Un cambio guardado en una entidad: qué tabla, qué registro, qué acción, quién y cuándo.
    /// </summary>
    public class Audit : Entity
    {
        public DateTime AuditDate { get; set; }
        public int EntityId { get; set; }
        public AuditAction Action { get; set; }
        public string ActionName { get; set; }
        public string TypeName { get; set; }
        public string TypeFullName { get; set; }
        public string TypeAssembly { get; set; }
        public string User { get; set; }
    }
}
