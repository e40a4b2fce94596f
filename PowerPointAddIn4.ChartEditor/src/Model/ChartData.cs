/*
 * JSON models for chart payloads exchanged with the editor, where MinimalChartData carries id,
 * chart type and shape name, and both other types extend it.
 */
using Newtonsoft.Json;

namespace PowerPointAddIn4.ChartEditor.Model
{
    /// <summary>
    /// Holds no link of its own; links live only on its ChartData sub-charts.
    /// </summary>
    public class ButterflyChartData : MinimalChartData
    {
        /// <summary>
        /// Each sub-chart carries its own id and link. See ChartUtils.GetButterflyDataLinks.
        /// </summary>
        [JsonProperty("dataControllers")] public ChartData[] SubCharts { get; set; }
    }

    public class ChartData : MinimalChartData
    {
        [JsonProperty("externalDataLink")] public DataLink DataLink { get; set; }
    }

    public class MinimalChartData
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("chartType")] public string ChartType { get; set; }
        [JsonProperty("shapeName")] public string ShapeName { get; set; }
    }
}
