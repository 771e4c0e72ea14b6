using System;
using System.ComponentModel.DataAnnotations;

namespace Ralrolio.Core.Domain.Entities.Audit
{
    /// <summary>
    /// Una apertura de pantalla por un usuario. ClosingDate es null mientras la pantalla sigue
    /// abierta.
    /// </summary>
    public class UserActivity : ValidatableEntity
    {
        [Required]
        [DomainSignature]
        public string User { get; set; }

        [Required]
        [DomainSignature]
        public string ViewName { get; set; }

        [DomainSignature]
        public DateTime OpeningDate { get; set; }

        public DateTime? ClosingDate { get; set; }

        /// <summary>
        /// En milisegundos.
        /// </summary>
        public long DurationInUse { get; set; }

        public string Empresa { get; set; }
    }
}
