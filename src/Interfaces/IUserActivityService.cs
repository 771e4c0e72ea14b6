/*
 * Declares the service contract for user activity audit records, adding two queries to the generic
 * base service and carrying the dependency and scope marker interfaces.
 */
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using System;
using System.Collections.Generic;

namespace Ralrolio.Core.Application.Interfaces
{
    public interface IUserActivityService : IBaseService<UserActivityDto>,
        ITransientDependency,
        IDbContextScoped
    {
        IList<String> GetViewNames();

        /// <summary>
        /// Takes a vista, a usuario and a desde to hasta date range to narrow the returned activity
        /// records.
        /// </summary>
        IList<UserActivityDto> GetAllFiltered(
                String vista,
                String usuario,
                DateTime desde,
                DateTime hasta);
    }
}
