/*
 * A named role holding a permission collection and an ApplyAmbitSecurity flag, with setters that
 * notify only on real changes except Description. Both constructors leave Permissions as an empty
 * collection. The name overload runs the parameterless constructor first. IsAllowedTo looks for a
 * permission with the given identifier whose AppliesAmbitSecurity is set, and compares ambit ids
 * only when an ambit is supplied. The role's own ApplyAmbitSecurity flag is not read by these
 * checks.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Infraestructure.Utils;
using Ralrolio.Core.Infraestructure.Validation.DataAnnotations;

namespace Ralrolio.Core.Application.Dto.Security
{
  public class UserRoleDto<TPermissionDto, TAmbit> : BaseDto where  TPermissionDto : PermissionDto<TAmbit> where TAmbit : BaseDto
  {
        #region Properties

        private string name;

    [IsRequired]
    public string Name {
      get { return name; }
      set {
                if (value == name) return;
                name = value;
                NotifyOfPropertyChange("Name");
      }
    }

    private string description;

    public string Description {
      get { return description; }
      set { description = value; NotifyOfPropertyChange(nameof(Description));}
    }

        #endregion

        #region Constructor

    public UserRoleDto()
    {
      Permissions = new ObservableCollection<TPermissionDto>();
    }

    /// <summary>
    /// Chaining to this() creates Permissions before Name is assigned.
    /// </summary>
    public UserRoleDto(string name) : this()
        {
            Name = name;
        }

        #endregion

        private bool applyAmbitSecurity;

        public bool ApplyAmbitSecurity
        {
            get { return applyAmbitSecurity; }
            set
            {
                if (value == applyAmbitSecurity) return;
                applyAmbitSecurity = value;
                NotifyOfPropertyChange(() => ApplyAmbitSecurity);
            }
        }

        private ObservableCollection<TPermissionDto> permissions;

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

    /// <summary>
    /// Passes the permission's own identifier and ambit, so a permission whose Ambit is null
    /// matches on identifier alone.
    /// </summary>
    public bool IsAllowedTo(TPermissionDto permission)
    {
            return IsAllowedTo(permission.Identifier, permission.Ambit);
    }

        public bool IsAllowedTo(string permission, TAmbit ambit)
        {
            if (!HasPermissions()) return false;

            // A null ambit turns the id comparison into true, so any ambit matches. With a stored
            // entry ("P", ambit 2, flag true), IsAllowedTo("P", null) is true and IsAllowedTo("P",
            // ambit 5) is false.
            return Permissions
              .ToList()
              .Exists(x => (x.Identifier == permission) && x.AppliesAmbitSecurity &&
                           (ambit != null ? x.Ambit.Id == ambit.Id : true)
              );
        }

        #region Methods

        public override string ToString()
    {
      return "{0} - {1}".Format(Name, Description);
    }

    #endregion
  }
}
