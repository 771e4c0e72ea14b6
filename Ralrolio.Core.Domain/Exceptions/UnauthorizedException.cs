/*
 * Exception whose message is assembled from the entity type, operation and missing permission set
 * through chained With calls.
 */
using System;

namespace Ralrolio.Core.Domain.Exceptions
{
    /// <summary>
    /// Se lanza cuando el usuario no tiene el permiso que exige una operación sobre una entidad.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        private string entityType;
        private string operationType;
        private string violatedPermission;

        /// <summary>
        /// Each With method stores its value and returns this same instance, so the calls chain
        /// inside a throw expression.
        /// </summary>
        public UnauthorizedException WithEntityType(string entityType)
        {
            this.entityType = entityType;
            return this;
        }

        public UnauthorizedException WithOperationtype(string operationType)
        {
            this.operationType = operationType;
            return this;
        }

        public UnauthorizedException WithViolatedPermission(string violatedPermission)
        {
            this.violatedPermission = violatedPermission;
            return this;
        }

        /// <summary>
        /// The message is built from the fields on every read, so any part never set shows as empty
        /// text.
        /// </summary>
        public override string Message
        {
            get { return $"Operation {operationType} on {entityType} denied: permission {violatedPermission} required."; }
        }
    }
}
