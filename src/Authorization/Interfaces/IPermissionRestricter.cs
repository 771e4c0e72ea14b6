/*
 * Declares whether a view model type may be opened within a given ambit DTO.
 */
using Ralrolio.Core.Application.Dto.Base;

namespace Ralrolio.Core.Application.Authorization.Interfaces
{
    public interface IPermissionRestricter<TAmbitDto>
        where TAmbitDto : BaseDto
    {
        bool CanOpen(System.Type viewModelType, TAmbitDto ambit);
    }
}
