/*
 * Holds one permission: its name, identifier, module, section, group, an ambit object of the
 * generic type, and whether ambit security applies. Every setter returns early on an equal value
 * and otherwise raises a change notification. The read-only Nombre, Modulo, Seccion and Grupo pass
 * the matching raw value through ResourceProviderFactory.TranslateLabel each time they are read
 * and keep no copy. Description falls back to a translation of Identifier when nothing has been
 * stored.
 */
using System.Linq.Expressions;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;

namespace Ralrolio.Core.Application.Dto.Security
{
  public class PermissionDto<TAmbitDto> : BaseDto where TAmbitDto : BaseDto
  {
    #region Properties
    
    private string name;

    public string Name
    {
      get { return name; }
      set {
                if (value == name) return;
                name = value;
                NotifyOfPropertyChange(() => Name);
      }
    }

    public string Nombre
    {
      // Computed on every read from Name, so it needs no field of its own.
      get { return ResourceProviderFactory.TranslateLabel(Name);  }
    }
    
    private string identifier;

    public string Identifier
    {
      get { return identifier; }
      set {
                        if (value == identifier) return;
                        identifier = value;
                        NotifyOfPropertyChange(() => Identifier);
      }
    }
    
    private string module;

    public string Module
    {
      get { return module; }
      set {
                if (value == module) return;
                module = value;
                NotifyOfPropertyChange(()=>Module);
      }
    }

    public string Modulo
    {
      get { return ResourceProviderFactory.TranslateLabel(Module); }
    }

    private string section;

    public string Section
    {
      get { return section; }
      set {
                if (value == section) return;
                section = value;
                NotifyOfPropertyChange(()=>Section);
      }
    }
    
    public string Seccion {
      get { return ResourceProviderFactory.TranslateLabel(Section); }
      
    }

    private string group;

    public string Group
    {
      get { return group; }
      set {
                if (value == group) return;
                group = value;
                NotifyOfPropertyChange(()=>Group);
      }
    }

    public string Grupo
    {
      get { return ResourceProviderFactory.TranslateLabel(Group); }
    }

    private TAmbitDto ambit;

    public TAmbitDto Ambit
    {
      get { return ambit; }
      set {
            // The static Equals handles a null on either side, so clearing an unset ambit with
            // null raises no notification.
            if (Equals(value, ambit)) return;
            ambit = value;
            NotifyOfPropertyChange(() => Ambit);
      }
    }
    
    private bool appliesAmbitSecurity;

    public bool AppliesAmbitSecurity
    {
      get { return appliesAmbitSecurity; }
      set {
                if (value == appliesAmbitSecurity) return;
                appliesAmbitSecurity = value;
                NotifyOfPropertyChange(nameof(AppliesAmbitSecurity));
      }
    }

    private string description;

    public string Description {
      get
      {
        if (string.IsNullOrEmpty(description))
        {
          // A null or empty description is replaced by the translated Identifier and cached in the
          // field. This bypasses the setter, so no notification fires. Later changes to Identifier
          // do not refresh the cached text; only assigning null or empty through the setter brings
          // the fallback back. If the translation itself comes back empty, it is retried on each
          // read.
          description = ResourceProviderFactory.TranslateLabel(Identifier);
        }

        return description;
      }
      set
            {
                if (value == description) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
    }

    #endregion

    #region Methods

    public override string ToString()
    {
      // With Module "Sales" and Name "Edit" this gives "Sales - Edit".
      return $"{Module} - {Name}";
    }

    #endregion
  }
}
