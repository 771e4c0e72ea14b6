/*
 * Holds one audit record mapped from the Audit entity: when it happened, the entity id, the action
 * and its name, the audited type's name, full name and assembly, and the user. Every setter writes
 * the field and then raises the change notification even when the value is unchanged, so with
 * tracking on any assignment marks the object HasChanges.
 */
using System;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;

namespace Ralrolio.Core.Application.Dto.Audit
{
    /// <summary>
    /// Because of MapFrom, the BaseDto constructor turns IsNotifying off when
    /// VariablesAccesibles.PerformanceImprovement is set.
    /// </summary>
    [MapFrom(typeof(Domain.Entities.Audit.Audit))]
    public class AuditDto : BaseDto
    {
        private DateTime auditDate;
        private int entityId;
        private AuditAction action;
        private string actionName;
        private string typeName;
        private string typeFullName;
        private string typeAssembly;
        private string user;

        public DateTime AuditDate
        {
            set
            {
                // The field is written before NotifyOfPropertyChange, so handlers and the Validate
                // run it may trigger see the new date.
                auditDate = value;
                NotifyOfPropertyChange("AuditDate");
            }
            get => auditDate;
        }

        public int EntityId
        {
            get => entityId;
            set
            {
                entityId = value;
                NotifyOfPropertyChange("EntityId");
            }
        }

        /// <summary>
        /// Action holds the enum value; ActionName is a separate string that no code here keeps in
        /// step with it.
        /// </summary>
        public AuditAction Action
        {
            get => action;
            set
            {
                action = value;
                NotifyOfPropertyChange("Action");
            }
        }

        public string ActionName
        {
            get => actionName;
            set
            {
                actionName = value;
                NotifyOfPropertyChange("ActionName");
            }
        }

        public string TypeName
        {
            get => typeName;
            set
            {
                typeName = value;
                NotifyOfPropertyChange("TypeName");
            }
        }

        public string TypeFullName
        {
            get => typeFullName;
            set
            {
                typeFullName = value;
                NotifyOfPropertyChange("TypeFullName");
            }
        }

        public string TypeAssembly
        {
            get => typeAssembly;
            set
            {
                typeAssembly = value;
                NotifyOfPropertyChange("TypeAssembly");
            }
        }

        public string User
        {
            get => user;
            set
            {
                user = value;
                NotifyOfPropertyChange("User");
            }
        }
    }
}
