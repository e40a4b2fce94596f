/*
 * Holds the editor configuration flags that the controllers adjust, and the description of a
 * chart's data link to a file, sheet and range.
 */
namespace PowerPointAddIn4.ChartEditor.Model
{
    public class WebEditorConfig
    {
        public bool isDebug { get; set; } = false;
        public bool isExcel { get; set; } = false;
        public bool isBackground { get; set; } = false;
        public string credentialsType { get; set; } = null;
        public string authType = "none";
    }
    
    public class DataLink
    {
        /// <summary>
        /// Compares range, sheet and path with ordinal string equality; Type is not compared, so
        /// two links that differ only in type count as equal.
        /// </summary>
        public bool IsEquals(DataLink other)
        {
            if (other == null) return false;
            return Range == other.Range && Sheet == other.Sheet && Path == other.Path;
        }
        
        /// <summary>
        /// The defaults make a new link a file link whose strings are empty rather than null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("type")] public string Type = "file";
        [Newtonsoft.Json.JsonProperty("range")] public string Range = "";
        [Newtonsoft.Json.JsonProperty("sheet")] public string Sheet = "";
        [Newtonsoft.Json.JsonProperty("path")] public string Path = "";
    }
}
