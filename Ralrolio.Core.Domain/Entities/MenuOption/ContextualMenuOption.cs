/*
 * Menu entry entity with a title, an icon File, an action string, a disabled flag and the
 * ParentView entities it is listed under.
 */
using System.Collections.Generic;

namespace Ralrolio.Core.Domain.Entities.MenuOption
{
    public class ContextualMenuOption : Entity
    {
        public string Title { get; set; }
        public File Icon { get; set; }
        public string Action { get; set; }
        public IList<ParentView> ParentViews { get; set; }
        public bool IsDisabled { get; set; }
    }
}
