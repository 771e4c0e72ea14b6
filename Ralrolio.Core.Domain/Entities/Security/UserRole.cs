/*
 * Named role that groups permissions of one ambit type; a user's Role carries these permissions
 * alongside the user's own Permissions list.
 */
using System.Collections.Generic;

namespace Ralrolio.Core.Domain.Entities.Security
{
    public class UserRole<TPermission, TAmbit> : Entity
        where TPermission : Permission<TAmbit>
        where TAmbit : Entity
    {
        public UserRole()
        {
            // Starting with an empty list lets callers Add permissions to a new role right away,
            // as the example does.
            Permissions = new List<TPermission>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool ApplyAmbitSecurity { get; set; }
        public IList<TPermission> Permissions { get; set; }
    }
}
