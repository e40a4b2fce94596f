// Stand-in for the web chart editor page: the part of the page that answers the host by itself,
// following the editor protocol. It gets linked ranges with requestSheetData and keeps a link's cell
// values under "values" of the link object; a range the host answers with "error" has no cells (null).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.Core
{
    internal class EditorPage
    {
        private readonly CoreWebView2 _browser;
        private readonly Dictionary<string, Action<string>> _requests = new Dictionary<string, Action<string>>();

        public EditorPage(CoreWebView2 browser)
        {
            _browser = browser;
        }

        public void Receive(string json)
        {
            var message = JObject.Parse(json);
            var type = (string)message["type"];
            var data = (string)message["data"];
            var id = (string)message["id"];
            if (id != null && _requests.TryGetValue(id, out var answer))
            {
                _requests.Remove(id);
                answer(type == "error" ? null : data);
                return;
            }

            switch (type)
            {
                case "closingWindow":
                    Send("close", "");
                    break;
                case "chart":
                    var chart = JObject.Parse(data);
                    var shapeInfo = (JObject)chart["shapeInfo"];
                    var chartData = (string)chart["data"];
                    _browser.ShowInput(Message("paste", Paste(shapeInfo, string.IsNullOrEmpty(chartData) ? new JObject { ["id"] = Guid.NewGuid().ToString(), ["chartType"] = "bar" } : JObject.Parse(chartData)), null));
                    break;
                case "getUpdated":
                    Reply(id, () =>
                    {
                        var request = JObject.Parse(data);
                        var updated = JObject.Parse((string)request["data"]);
                        var shape = (JObject)request["shapeInfo"];
                        if (!(bool)request["updateFromLink"])
                        {
                            Send("paste", Paste(shape, updated), id);
                            return;
                        }
                        RequestLinks(updated, results =>
                        {
                            foreach (var (link, values) in results) link["values"] = values;
                            Send("paste", Paste(shape, updated), id);
                        });
                    });
                    break;
                case "checkLinkChange":
                    Reply(id, () => RequestLinks(JObject.Parse(data), results =>
                    {
                        var status = results.Count == 0 || results.Any(x => x.values.Type == JTokenType.Null) ? "unknown"
                            : results.All(x => JToken.DeepEquals(x.link["values"], x.values)) ? "no_changes" : "changed";
                        Send("linkStatus", status, id);
                    }));
                    break;
            }
        }

        /// <summary>Runs the page's work for a request; a failure is answered with type "error".</summary>
        private void Reply(string id, Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                Send("error", e.Message, id);
            }
        }

        /// <summary>Asks the host for the cells of each file link of the chart (one per sub-chart of a
        /// butterfly chart) and hands on each link with the cell values it got.</summary>
        private void RequestLinks(JObject chart, Action<List<(JObject link, JToken values)>> done)
        {
            var parts = chart["dataControllers"] is JArray controllers ? controllers.OfType<JObject>() : new[] { chart };
            var links = parts.Select(x => x["externalDataLink"] as JObject).Where(x => x != null && (string)x["type"] == "file").ToList();
            var results = new List<(JObject link, JToken values)>();
            if (links.Count == 0) done(results);
            foreach (var link in links)
            {
                var requestId = Guid.NewGuid().ToString();
                _requests[requestId] = cells =>
                {
                    var rows = JToken.Parse(cells ?? "null");
                    results.Add((link, rows.Type == JTokenType.Array ? new JArray(rows.Select(row => new JArray(row.Select(cell => cell["v"])))) : (JToken)JValue.CreateNull()));
                    if (results.Count == links.Count) done(results);
                };
                Send("requestSheetData", new JObject { ["sheet"] = link["sheet"], ["range"] = link["range"] }.ToString(Formatting.None), requestId);
            }
        }

        private static string Paste(JObject shapeInfo, JObject chart)
        {
            return new JObject
            {
                ["shapeName"] = shapeInfo?["shapeName"], ["width"] = shapeInfo?["width"] ?? 400, ["height"] = shapeInfo?["height"] ?? 300,
                ["isMainChart"] = true, ["data"] = chart.ToString(Formatting.None)
            }.ToString(Formatting.None);
        }

        private static string Message(string type, string data, string id)
        {
            return new JObject { ["type"] = type, ["data"] = data, ["id"] = id }.ToString(Formatting.None);
        }

        private void Send(string type, string data, string id = null)
        {
            var message = Message(type, data, id);
            _browser.Later(() => _browser.PostFromPage(message));
        }
    }
}
