/*
 * Declares the two calls an editor controller makes to act on slide shapes: one takes full chart
 * data and the other takes minimal chart data, and each also takes the calling controller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerPointAddIn4.ChartEditor.Excel;
using PowerPointAddIn4.ChartEditor.Model;
using PowerPointAddIn4.ChartEditor.Service;
using PowerPointAddIn4.ChartEditor.Utils;
using Slider.Common.Services;

namespace PowerPointAddIn4.ChartEditor
{
   public interface IShapesController
    {
        void Upsert(ChartEditorControllerBase editor, OfficeChartData data);
        void Delete(ChartEditorControllerBase editor, MinimalChartData data);
    }
}
