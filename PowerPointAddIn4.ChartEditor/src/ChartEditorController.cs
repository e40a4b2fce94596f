using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace PowerPointAddIn4.ChartEditor
{
    /// <summary>
    /// The interactive editor: it keeps the chart being edited with its shape info and sends them to
    /// the page, again after a web view reset.
    /// </summary>
    public class ChartEditorController : ChartEditorControllerBase
    {
        private PowerPointShapeInfo _shapeInfo;
        private string _chartData;

        internal ChartEditorController(EditorConfig config, ChartEditorForm view, IShapesController shapesController) : base(config, view, shapesController)
        {
        }

        public void SetChart(PowerPointShapeInfo shapeInfo, string chartData)
        {
            _shapeInfo = shapeInfo;
            _chartData = chartData;
            SendChart();
        }

        public void SetDependenciesInfo(OfficeChartData[] dependencies)
        {
            SendMessageToBrowser("dependencies", JsonConvert.SerializeObject(dependencies));
        }

        protected override void HandleBrowserMessage(BrowserMessage message)
        {
            // "close" is the page's answer to "closingWindow".
            if (message.Type == "close")
            {
                Close();
                return;
            }
            base.HandleBrowserMessage(message);
        }

        protected override void OnWebViewReset(CoreWebView2 webview)
        {
            base.OnWebViewReset(webview);
            SendChart();
        }

        private void SendChart()
        {
            SendMessageToBrowser("chart", JsonConvert.SerializeObject(new { shapeInfo = _shapeInfo, data = _chartData ?? "" }));
        }
    }
}
