using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Entidad con Id entero. Su signatura son las propiedades marcadas con DomainSignature: dos
    /// entidades con los mismos valores en ellas son duplicadas.
    /// </summary>
    public abstract class Entity : EntityWithTypedId<int>
    {
        public IEnumerable<PropertyInfo> GetSignatureProperties()
        {
            return GetType().GetProperties().Where(x => x.IsDefined(typeof(DomainSignatureAttribute), true));
        }

        public IEnumerable<object> GetSignaturePropertiesValues()
        {
            return GetSignatureProperties().Select(x => x.GetValue(this, null));
        }
    }
}
