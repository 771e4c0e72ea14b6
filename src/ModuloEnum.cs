/*
 * Module identifiers with fixed, non-contiguous data-contract values 8, 12, 13, 14, 17 and 18;
 * IberLey and ListadoCalculosCustom are marked obsolete.
 */
using System.Runtime.Serialization;

namespace Ralrolio.Core.Application
{
    [DataContract]
    public enum ModuloEnum
    {
        [EnumMember]
        [System.Obsolete]
        IberLey=8,
        [EnumMember]
        SuscripcionConvenios=12,
        [EnumMember]
        RegistroSalarial = 13,
        [EnumMember]
        NetContrata = 14,
        [EnumMember]
        [System.Obsolete]
        ListadoCalculosCustom = 17,
        [EnumMember]
        OpenBudget = 18

    }
}
