using System.Collections.Generic;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Converts the remarks of a core data into remark items.
    /// </summary>
    public delegate List<RemarkItem> ConvertRemarkItemCoreList(List<RemarkItemCore> lstRemarkItemCores);
}
