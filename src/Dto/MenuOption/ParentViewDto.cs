/*
 * Maps ParentView with only a Name, an auto-property whose edits raise no notification and never
 * set HasChanges.
 */
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.MenuOption;

namespace Ralrolio.Core.Application.Dto.MenuOption
{
    [MapFrom(typeof(ParentView))]
    public class ParentViewDto : BaseDto
    {
        public string Name { get; set; }
    }
}
