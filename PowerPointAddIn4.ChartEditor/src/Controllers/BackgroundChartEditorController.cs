/*
 * Extends the shared editor controller with spreadsheet reads and two request-and-reply calls into
 * the web editor. The editor config reports Excel support only when an adapter was supplied.
 * Incoming "requestSheetData" messages are answered from that adapter, and every other message
 * goes to the base handler. UpdateChart and CheckLinkChange each post a message through the
 * communication service. The reply comes back through a callback registered under the message id,
 * so each callback runs at most once, when the matching response arrives.
 */
using System;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Excel;
using PowerPointAddIn4.ChartEditor.Model;
using PowerPointAddIn4.ChartEditor.Service;

namespace PowerPointAddIn4.ChartEditor.Controllers
{
    public class BackgroundChartEditorController : ChartEditorControllerBase
    {
        /// <summary>
        /// May be null: the config then reports no Excel support, and a sheet data request is
        /// answered with the JSON text null.
        /// </summary>
        private IExcelAdapter _excelAdapter;
        public BackgroundChartEditorController(EditorConfig config, ChartEditorForm view, IShapesController shapesController, IExcelAdapter excelAdapter) : base(config, view, shapesController)
        {
            this._excelAdapter = excelAdapter;
        }

        protected override WebEditorConfig GetEditorConfiguration(bool isDebug)
        {
            var conf = base.GetEditorConfiguration(isDebug);
            conf.isExcel = _excelAdapter != null;
            return conf;
        }

        protected override void HandleBrowserMessage(BrowserMessage message)
        {
            if (message.Type == "requestSheetData")
            {
                try
                {
                    // The request body names a sheet and a range; malformed JSON throws here and
                    // takes the error reply below.
                    SpreadsheetDataLink link = JsonConvert.DeserializeObject<SpreadsheetDataLink>(message.Data);
                    SendMessageToBrowser("sheetData", JsonConvert.SerializeObject(_excelAdapter?.GetData(link)), message.Id);
                }
                catch (Exception ex)
                {
                    // A sheet that cannot be read is answered with type "error" under the request id.
                    SliderEventLog.Logger.LogError(ex, "msg type: " + message.Type);
                    SendMessageToBrowser("error", ex.Message, message.Id);
                }
            }
            else
            {
                base.HandleBrowserMessage(message);
            }
        }

        public void UpdateChart(PowerPointShapeInfo shapeInfo, string chartData, bool updateFromLink, Action<OfficeChartData> callback = null)
        {
            // The payload wraps the raw chart data string, the shape info and the link flag into
            // one JSON object with the keys data, shapeInfo and updateFromLink.
            var msg = new BrowserMessage("getUpdated", JsonConvert.SerializeObject(new
            {
                data = chartData,
                shapeInfo,
                updateFromLink
            }));
            // Stays null when no callback is given, so SendMessage registers nothing and a reply
            // with this id falls through to the general MessageReceived event.
            WebCommunicationService.EditorActionCallback cb = null;
            if (callback != null)
            {
                cb = (response, success) =>
                {
                    // success is false when the reply's type is "error"; the caller then gets null
                    // instead of chart data.
                    if (success)
                    {
                        callback.Invoke(JsonConvert.DeserializeObject<OfficeChartData>(response.Data));
                    }
                    else
                    {
                        callback.Invoke(null);
                    }
                };
            }
            CommunicationService.SendMessage(msg, cb);
        }

        public void CheckLinkChange(string chartData, Action<string> callback)
        {
            // The chart data string is sent as the message body unchanged.
            var msg = new BrowserMessage("checkLinkChange", chartData);
            // callback is called without a null check, so it must be supplied; it receives the
            // reply body as text, or null on an error reply.
            CommunicationService.SendMessage(msg, (response, success) =>
            {
                if (success)
                {
                    callback.Invoke(response.Data);
                }
                else
                {
                    callback.Invoke(null);
                }
            });
        }
    }
}
