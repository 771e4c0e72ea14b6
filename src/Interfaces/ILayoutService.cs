/*
 * Declares layout storage for grids, keyed by user id, grid name and screen key: listing, fetching
 * the active layout, creating default or named layouts from XML, finding one by name, and marking
 * one active by id.
 */
using Ralrolio.Core.Application.Dto.SaveLayout;
using System.Collections.Generic;

namespace Ralrolio.Core.Application.Interfaces
{
    public interface ILayoutService : IBaseService<LayoutDto>
    {
        IList<LayoutDto> GetLayouts(int userId, string gridName, string screenKey);
        LayoutDto GetActiveLayout(int userId, string gridName, string screenKey);
        LayoutDto CreateDefaultLayout(int userId, string gridName, string screenKey);
        LayoutDto CreateOriginalLayout(int userId, string gridName, string screenKey, string layoutName, string layoutXml);
        LayoutDto GetLayoutByDomainSignature(int userId, string gridName, string screenKey, string name);
        void MarkLayoutAsActive(int id);
    }
}
