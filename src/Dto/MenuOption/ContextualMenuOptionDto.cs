/*
 * Maps ContextualMenuOption; its auto-properties raise no notifications, while Icon and
 * ParentViews are reached by the BaseDto graph walks as an aggregate and a list.
 */
using System.Collections.Generic;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.MenuOption;

namespace Ralrolio.Core.Application.Dto.MenuOption
{
    [MapFrom(typeof(ContextualMenuOption))]
    public class ContextualMenuOptionDto : BaseDto
    {
        public string Title { get; set; }

        public virtual FileDto Icon { get; set; }

        public string Action { get; set; }

        public virtual IList<ParentViewDto> ParentViews { get; set; }

        public bool IsDisabled { get; set; }
    }
}
