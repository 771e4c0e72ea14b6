/*
 * A bindable data object for a saved screen layout, mapped from the Layout entity. Each property
 * setter stores its value and raises a change notification through the base class, so bound views
 * refresh. Screen, Grid, UserId and Name carry Required for data-annotation validation. Only
 * IsDefault returns early when the new value equals the current one; the other setters notify on
 * every assignment, even an unchanged one.
 */
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.SaveLayouts;

namespace Ralrolio.Core.Application.Dto.SaveLayout
{
    [MapFrom(typeof(Layout))]
    public class LayoutDto : BaseDto
    {
        private string screen;
        [Required]
        public string Screen
        {
            get { return screen; }
            set { screen = value; NotifyOfPropertyChange(nameof(Screen)); }
        }

        private string grid;
        [Required]
        public string Grid {
            get { return grid; }
            set { grid = value; NotifyOfPropertyChange(nameof(Grid)); }
        }
        private int userId;
        [Required]
        public int UserId {
            get { return userId; }
            set { userId = value; NotifyOfPropertyChange(nameof(UserId)); }
        }

        private string name;
        [Required]
        public string Name {
            get { return name; }
            set { name = value; NotifyOfPropertyChange(nameof(Name)); }
        }
        
        private bool isActive;
        public bool IsActive {
            get { return isActive; }
            set { isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        private bool isOriginalLayout;
        public bool IsOriginalLayout {
            get { return isOriginalLayout; }
            set { isOriginalLayout = value; NotifyOfPropertyChange(nameof(IsOriginalLayout)); }
        }
        public override string ToString()
        {
            // The "{0}" format with a single argument yields just Name; string.Format turns a null
            // Name into an empty string rather than throwing.
            return string.Format(CultureInfo.CurrentCulture, "{0}", Name);
        }
        private string streamLayout;

        public string StreamLayout {
            get { return streamLayout; }
            set { streamLayout = value;NotifyOfPropertyChange(nameof(StreamLayout)); }
        }

        private bool isDefault;
        public bool IsDefault {
            get { return isDefault;  }
            set {
                // An equal value leaves the field alone and raises no notification, so repeated
                // assignments of the same flag stay silent.
                if (value == this.isDefault) return;
                this.isDefault = value;
                NotifyOfPropertyChange(nameof(IsDefault));
            }
        }
    }
}
