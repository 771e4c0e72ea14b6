using System.Collections.Generic;

namespace Ralrolio.Core.Domain.Entities.Security
{
    /// <summary>
    /// Usuario de la aplicación. HashedPassword se calcula a partir de la contraseña y el login.
    /// </summary>
    public class User<TRole, TPermission, TAmbit> : Entity, IUser, IAuthenticatedUser
        where TRole : UserRole<TPermission, TAmbit>
        where TPermission : Permission<TAmbit>
        where TAmbit : Entity
    {
        public User()
        {
            Permissions = new List<TPermission>();
        }

        public string UserName { get; set; }
        public string HashedPassword { get; set; }
        public bool IsAdmin { get; set; }
        public TRole Role { get; set; }
        public IList<TPermission> Permissions { get; set; }
    }
}
