/*
 * Declares license checks: whether a license is active or has a module, a collective agreement's
 * module state, and an obsolete URL lookup; it inherits transient, lifetime and DbContext-scope
 * marker interfaces.
 */
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using System;

namespace Ralrolio.Core.Application.Interfaces
{
    public interface ILicenciaService : ITransientDependency, ILifetimeDependency, IDbContextScoped
    {
        Boolean HasActivatedModulo(ModuloEnum modulo, String licencia);

        [Obsolete]
        String GetUrlIberLey(String licencia);
        
        EstadoModulo GetEstadoConvenio(String codigoConvenioColectivo, String licencia);

        Boolean HasActivatedLicencia(String licencia);
    }
}
