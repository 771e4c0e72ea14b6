/*
 * Entity holding only a Name, used in a ContextualMenuOption's ParentViews list.
 */
namespace Ralrolio.Core.Domain.Entities.MenuOption
{
    public class ParentView : Entity
    {
        public string Name { get; set; }
    }
}
