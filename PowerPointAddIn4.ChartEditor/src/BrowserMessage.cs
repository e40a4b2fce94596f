using Newtonsoft.Json;

namespace PowerPointAddIn4.ChartEditor
{
    /// <summary>
    /// One message between the host and the editor page; Data is a string, often JSON. A reply keeps
    /// the request's Id.
    /// </summary>
    public class BrowserMessage
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("data")] public string Data { get; set; }
        [JsonProperty("id")] public string Id { get; set; }

        public BrowserMessage(string type, string data, string id = null)
        {
            Type = type;
            Data = data;
            Id = id;
        }
    }
}
