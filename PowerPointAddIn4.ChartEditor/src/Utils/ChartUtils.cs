/*
 * Reads and rewrites chart JSON. A chart whose chartType contains "butterfly", in any case, keeps
 * its ids and data links per sub-chart, and any other chart keeps one id and one link at the top
 * level. GetId, UpdateID and GetDataLinks each branch on that test. GetAlignedPosition places a
 * chart beside its parent rectangle. Each method that parses JSON throws when the chartType key is
 * missing.
 */
using Newtonsoft.Json.Linq;
using PowerPointAddIn4.ChartEditor.Model;
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;

namespace PowerPointAddIn4.ChartEditor.Utils
{
    public static class ChartUtils
    {
        /// <summary>
        /// For a butterfly chart the result is all controller ids joined without separators, so
        /// "a1" and "b2" give "a1b2", and entries without an id add nothing. A plain chart without
        /// an id gets a fresh GUID, so repeated calls on it return different values.
        /// </summary>
        public static string GetId(string data)
        {
            var jData = JObject.Parse(data);
            var type = jData["chartType"].ToString().ToLower();
            var result = "";
            if (type.IndexOf("butterfly") < 0)
            {
                result = jData["id"]?.ToString() ?? Guid.NewGuid().ToString();
            }
            else
            {
                foreach (var controller in jData["dataControllers"])
                {
                    result += controller["id"]?.ToString();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Assigns fresh GUIDs in the same places GetId reads, so the returned chart shares no id
        /// with the input; the result is indented JSON.
        /// </summary>
        public static string UpdateID(string data)
        {
            var jData = JObject.Parse(data);
            var type = jData["chartType"].ToString().ToLower();
            if (type.IndexOf("butterfly") < 0)
            {
                jData["id"] = Guid.NewGuid().ToString();
            }
            else
            {
                foreach (var controller in jData["dataControllers"])
                {
                    controller["id"] = Guid.NewGuid().ToString();
                }
            }
            return jData.ToString();
        }

        /// <summary>
        /// Null or empty data yields no links; a plain chart always yields exactly one entry, whose
        /// fields may be null.
        /// </summary>
        public static DataLinkWithId[] GetDataLinks(string data)
        {
            if (string.IsNullOrEmpty(data)) return Array.Empty<DataLinkWithId>();
            var jData = JObject.Parse(data);
            var type = jData["chartType"].ToString().ToLower();
            if (type.IndexOf("butterfly") < 0)
            {
                return new[] { GetChartDataLink(data) };
            }
            
            return GetButterflyDataLinks(data);
        }

        /// <summary>
        /// Places the chart outside the parent on the named side, centred along that side. With the
        /// parent at (100, 50) sized 200 by 100 and a chart sized 80 by 40, "left" gives (20, 80),
        /// "right" gives (300, 80) and "bottom" gives (160, 150). "top", or any other value
        /// including null, gives (160, 10).
        /// </summary>
        public static PointF GetAlignedPosition(OfficeChartData data)
        {
            var parentRect = data.ParentRect;
            
            float x, y;
            switch (data.Align)
            {
                case "left":
                    x = parentRect.X - data.Width;
                    y = parentRect.Y + (parentRect.Height - data.Height) / 2;
                    break;
                case "right":
                    x = parentRect.X + parentRect.Width;
                    y = parentRect.Y + (parentRect.Height - data.Height) / 2;
                    break;
                case "bottom":
                    x = parentRect.X + (parentRect.Width - data.Width) / 2;
                    y = parentRect.Y + parentRect.Height;
                    break;
                case "top":
                default:
                    x = parentRect.X + (parentRect.Width - data.Width) / 2;
                    y = parentRect.Y - data.Height;
                    break;
            }
            return new PointF(x, y);
        }
        
        public static bool IsValidFileLink(DataLink link)
        {
            // Type must be exactly "file", case included, and the path must contain non-whitespace
            // text; sheet and range are not checked.
            return link != null && link.Type == "file" && !string.IsNullOrWhiteSpace(link.Path);
        }

        private static DataLinkWithId GetChartDataLink(string data)
        {
            var jData = JsonConvert.DeserializeObject<ChartData>(data);
            // A null deserialization result gives an empty entry with a null id and a null link,
            // rather than null.
            return jData == null ? new DataLinkWithId() : new DataLinkWithId(jData.Id, jData.DataLink);
        }
        
        private static DataLinkWithId[] GetButterflyDataLinks(string data)
        {
            var jData = JsonConvert.DeserializeObject<ButterflyChartData>(data);
            var controllers = jData?.SubCharts;
            // A missing sub-chart list gives no links instead of throwing.
            if (controllers == null) return Array.Empty<DataLinkWithId>();
            
            return controllers.Select(x => new DataLinkWithId(x.Id, x.DataLink)).ToArray();
        }
    }
    
    public class DataLinkWithId
    {
        /// <summary>
        /// The id of the chart or sub-chart that the link belongs to.
        /// </summary>
        public string Guid;
        public DataLink Link;
        public DataLinkWithId() { }
        public DataLinkWithId(string id, DataLink link)
        {
            Guid = id;
            Link = link;
        }
    }
}
