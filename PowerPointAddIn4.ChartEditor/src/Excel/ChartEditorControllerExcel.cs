/*
 * Drives the chart editor while it is hosted in Excel, so the config always reports Excel support.
 * The web editor's selection and sheet data requests are answered from the adapter. Other message
 * types go to the base controller, but inside the same try block, so a failure there is also
 * logged and answered. SpreadsheetDataLink and CellObject are the JSON shapes of a sheet reference
 * and of one cell.
 */
using System;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Model;

namespace PowerPointAddIn4.ChartEditor.Excel
{
    public class ChartEditorControllerExcel : ChartEditorController
    {
        private readonly IExcelAdapter _excelAdapter;
        internal ChartEditorControllerExcel(EditorConfig config, ChartEditorForm view, IShapesController shapesController, IExcelAdapter excelAdapter) : base(config, view, shapesController)
        {
            this._excelAdapter = excelAdapter;
        }
        
        protected override WebEditorConfig GetEditorConfiguration(bool isDebug)
        {
            var conf = base.GetEditorConfiguration(isDebug);
            conf.isExcel = true;
            return conf;
        }

        protected override void HandleBrowserMessage(BrowserMessage message)
        {
            try
            {
                switch (message.Type)
                {
                    case "requestSheetSelection":
                        // Replies with the current selection as a sheet and range pair, under the
                        // request id.
                        SendMessageToBrowser("sheetSelection", JsonConvert.SerializeObject(_excelAdapter.GetSelection()), message.Id);
                        break;
                    case "requestSheetData":
                        // A failure in parsing or reading the sheet is caught below, logged and
                        // answered with type "error" under the request id.
                        SpreadsheetDataLink link = JsonConvert.DeserializeObject<SpreadsheetDataLink>(message.Data);
                        SendMessageToBrowser("sheetData", JsonConvert.SerializeObject(_excelAdapter.GetData(link)), message.Id);
                        break;
                    default:
                        base.HandleBrowserMessage(message);
                        break;
                }
            }
            catch (Exception ex)
            {
                SliderEventLog.Logger.LogError(ex, "msg type: " + message.Type);
                // A message without an id has no request to answer, so its failure is only logged.
                if (message.Id != null) SendMessageToBrowser("error", ex.Message, message.Id);
            }
        }
    }

    public class SpreadsheetDataLink
    {
        [JsonProperty("sheet")] public string Sheet { get; set; }
        [JsonProperty("range")] public string Range { get; set; }
    }

    /// <summary>
    /// One cell as sent to the web editor: its value goes under key v and its kind under key t,
    /// which the serializer writes as the enum's number by default.
    /// </summary>
    public class CellObject
    {
        [JsonProperty("v")] public object Value { get; set; }
        [JsonProperty("t")] public ExcelDataType Type { get; set; }
    }
}
