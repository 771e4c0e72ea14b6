namespace Ralrolio.Core.Domain.Entities.Security
{
    /// <summary>
    /// Un permiso se identifica por su Identifier dentro de un ámbito.
    /// </summary>
    public class Permission<TAmbit> : Entity where TAmbit : Entity
    {
        public string Name { get; set; }

        [DomainSignature]
        public string Identifier { get; set; }

        public string Module { get; set; }
        public string Section { get; set; }
        public string Group { get; set; }

        [DomainSignature]
        public TAmbit Ambit { get; set; }

        public bool AppliesAmbitSecurity { get; set; }
        public string Description { get; set; }
    }
}
