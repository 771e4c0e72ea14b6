/*
 * Loads audit records from the repository, removes those whose TypeName appears in
 * VariablesAccesibles.TablasExcluidas, and projects the rest to AuditDto through the injected type
 * adapter. The second overload narrows the same query with optional table, user and date filters
 * before turning it into a list.
 */
using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrolio.Core.Application
{
    public class AuditService : IAuditService, ITransientDependency
    {
        /// <summary>
        /// Set by Unity property injection, not by a constructor, so an instance created outside
        /// the container leaves this null and both methods fail.
        /// </summary>
        [Dependency]
        public IRepositoryFactory RepositoryFactory { get; set; }

        [Dependency]
        public ITypeAdapter TypeAdapter { get; set; }

        public IList<AuditDto> GetAllAudits()
        {
            IList<AuditDto> toReturn = null;
            var audits = RepositoryFactory.GetAll<Audit>().Where(a => !VariablesAccesibles.TablasExcluidas.Contains(a.TypeName)).ToList();
            if (audits != null)
            {
                toReturn = audits.ProjectedAsCollection<Audit, AuditDto>(TypeAdapter);
            }

            return toReturn;
        }


        public IList<AuditDto> GetAllAudits(string tabla, string usuario, DateTime? fechaInicio, DateTime? fechaFinal)
        {
            IList<AuditDto> toReturn = null;
            var data = RepositoryFactory.GetAll<Audit>().Where(a => !VariablesAccesibles.TablasExcluidas.Contains(a.TypeName));
            if (!string.IsNullOrEmpty(tabla))
                data = data.Where(a => a.TypeName.Equals(tabla));
            if (!string.IsNullOrEmpty(usuario))
                data = data.Where(a => a.User.Equals(usuario));
            // Both date bounds are inclusive, so an audit stamped exactly at fechaFinal is kept. A
            // null or empty tabla or usuario, or a missing date, adds no filter.
            if (fechaInicio.HasValue)
                data = data.Where(a => a.AuditDate >= fechaInicio.Value);
            if (fechaFinal.HasValue)
                data = data.Where(a => a.AuditDate <= fechaFinal.Value);

            var audits = data.ToList();
            if (audits != null)
            {
                toReturn = audits.ProjectedAsCollection<Audit, AuditDto>(TypeAdapter);
            }

            return toReturn;
        }
    }
}
