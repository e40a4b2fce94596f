/*
 * Describes a chart shape over an Office shape type, with its data links, its link sync state and
 * its serialized chart data.
 */
using PowerPointAddIn4.ChartEditor.Utils;

namespace PowerPointAddIn4.ChartEditor.Interfaces
{
    public interface IChartShape<TOfficeShape>
    {
        TOfficeShape Shape { get; }
        DataLinkWithId[] Links { get; }
        Model.ChartLinkSyncInfo LinkSyncInfo { get; }
        void SetLinkSyncStatus(string status);
        string GetData();
    }
}
