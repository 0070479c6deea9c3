using System.Collections.Generic;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Converts remark items into the remarks of a core data.
    /// </summary>
    public delegate List<RemarkItemCore> ConvertRemarkItemList(List<RemarkItem> lstRemarkItems);
}
