/*
 * Declares an audit query service returning AuditDto lists, either all audits or by table, user
 * and a start and end date that may each be null.
 */
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using System;
using System.Collections.Generic;

namespace Ralrolio.Core.Application.Interfaces
{
    public interface IAuditService : ITransientDependency, IDbContextScoped
    {
        IList<AuditDto> GetAllAudits();
        IList<AuditDto> GetAllAudits(string tabla, string usuario, DateTime? fechaInicio, DateTime? fechaFinal);
    }
}
