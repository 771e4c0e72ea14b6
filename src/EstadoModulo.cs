/*
 * Subscription state of a module, serialized by data contract as -1, 0 or 1.
 */
using System.Runtime.Serialization;

namespace Ralrolio.Core.Application
{
    [DataContract]
    public enum EstadoModulo
    {
        [EnumMember]
        SinSuscripcion = -1,
        [EnumMember]
        ConSuscripcionNoActivo=0,
        [EnumMember]
        ConSuscripcionActivo=1

    }
}
