using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Model;

namespace PowerPointAddIn4.ChartEditor
{
    /// <summary>
    /// A chart as the editor returns it: its JSON in Data, with the shape's name and size.
    /// </summary>
    public class OfficeChartData : MinimalChartData
    {
        [JsonProperty("data")] public string Data { get; set; }
        [JsonProperty("width")] public float Width { get; set; }
        [JsonProperty("height")] public float Height { get; set; }
        /// <summary>Side of the parent chart that a dependent chart is placed on.</summary>
        [JsonProperty("align")] public string Align { get; set; }
        [JsonProperty("isMainChart")] public bool IsMainChart { get; set; }
        /// <summary>The parent chart's box, set by the host for ChartUtils.GetAlignedPosition.</summary>
        [JsonIgnore] public RectangleF ParentRect { get; set; }
    }

    public class PowerPointShapeInfo
    {
        [JsonProperty("shapeName")] public string ShapeName { get; set; }
        [JsonProperty("width")] public float Width { get; set; }
        [JsonProperty("height")] public float Height { get; set; }
        [JsonProperty("colors")] public Dictionary<string, string> Colors { get; set; }
    }
}
