using System.Linq;
using Newtonsoft.Json.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Utils
{
    public static class ExcelUtils
    {
        /// <summary>The first chart among the shapes, or null.</summary>
        public static Excel.Shape GetChartFromShapeRange(Excel.ShapeRange shapes)
        {
            return shapes.Cast<Excel.Shape>().FirstOrDefault(IsChart);
        }

        /// <summary>A chart is a shape whose alternative text is chart JSON (it has a chartType).</summary>
        public static bool IsChart(Excel.Shape shape)
        {
            try
            {
                return JObject.Parse(shape.AlternativeText ?? "")["chartType"] != null;
            }
            catch
            {
                return false;
            }
        }

        public static bool HasUnsavedChanges(this Excel.Workbook workbook) => !workbook.Saved;
    }
}
