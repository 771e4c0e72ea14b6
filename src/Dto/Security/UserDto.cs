/*
 * A user with a hashed password, user name, role, admin flag and its own permission list,
 * implementing the authentication and authorization interfaces. The constructor creates an empty
 * permission collection and attaches the base class's NotifyCollectionChanged handler to it.
 * IsAllowedTo checks only this user's own Permissions, not those of Role. The single-argument
 * overload fixes the identifier to "AccesoEmpresas". AggregatesHasChanges reports whether any
 * contained permission has pending changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ralrolio.Core.Application.Authorization.Interfaces;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities.Security;

namespace Ralrolio.Core.Application.Dto.Security
{
    public class UserDto<TRoleDto, TPermissionDto, TAmbit> : BaseDto, IUser, IAuthorizatedUser<TRoleDto, TPermissionDto, TAmbit>, IAuthenticatedUser
      where TRoleDto : UserRoleDto<TPermissionDto, TAmbit>
      where TPermissionDto : PermissionDto<TAmbit>
      where TAmbit : BaseDto
    {
        private string hashedPassword;
        private string userName;
        private TRoleDto role;
        private ObservableCollection<TPermissionDto> permissions;

        
        public UserDto()
        {
            // The collection is assigned through the property, so Permissions is non-null and
            // empty once construction finishes.
            Permissions = new ObservableCollection<TPermissionDto>();
            this.Permissions.CollectionChanged += NotifyCollectionChanged;
        }

        public string HashedPassword
        {
            get { return hashedPassword; }
            set
            {
                if (value != hashedPassword)
                {
                    hashedPassword = value;
                    NotifyOfPropertyChange("HashedPassword");
                }
            }
        }


        public string UserName
        {
            get { return userName; }
            set
            {
                if (value != userName)
                {
                    userName = value;
                    NotifyOfPropertyChange("UserName");
                }
            }
        }

        public TRoleDto Role
        {
            get { return role; }
            set
            {
                if (value == role) return;
                role = value;
                NotifyOfPropertyChange("Role");
            }
        }

        public ObservableCollection<TPermissionDto> Permissions {
            get { return permissions; }
            set {
                if (Equals(value, permissions)) return;
                permissions = value;
                NotifyOfPropertyChange(nameof(Permissions));
            }
        }

        public bool HasPermissions()
        {
            return Permissions != null && Permissions.Count > 0;
        }

        public bool IsAllowedTo(string permission, int ambitId)
        {
            // A null or empty permission list denies every request without scanning.
            if (!HasPermissions()) return false;
            
            // A permission grants access only if all three conditions hold: its identifier
            // matches, its ambit id matches, and AppliesAmbitSecurity is true. For example, an
            // entry ("P", ambit 3, true) makes IsAllowedTo("P", 3) true and IsAllowedTo("P", 4)
            // false. The same entry with the flag false never grants access.
            return Permissions
                .ToList()
                .Exists(x => (x.Identifier == permission) && 
                             (x.Ambit.Id == ambitId) && 
                             x.AppliesAmbitSecurity);
        }

        public bool IsAllowedTo(int ambitId)
        {
            return IsAllowedTo("AccesoEmpresas", ambitId);
        }


        private bool isAdmin;
        public bool IsAdmin
        {
            get { return isAdmin; }
            set
            {
                if (value == isAdmin) return;
                isAdmin = value;
                NotifyOfPropertyChange("IsAdmin");
            }
        }

        public override bool AggregatesHasChanges
        {
            get
            {
                // Any returns false on an empty list, so a user with no permissions reports no
                // aggregate changes.
                return Permissions.Any(x => x.HasChangesWithAggregates);
            }
        }
    }
}
