using ExcelAddIn1.Model;
using PowerPointAddIn4.ChartEditor;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Service.Factory
{
    public static class ChartShapeFactory
    {
        /// <summary>Adds a shape holding the chart to the sheet, at its top left.</summary>
        public static ChartShape Create(ExtendedWorkbook workbook, Excel.Worksheet sheet, OfficeChartData data)
        {
            var shape = sheet.Shapes.AddShape(Excel.MsoAutoShapeType.msoShapeRectangle, 10, 10, data.Width, data.Height);
            shape.AlternativeText = data.Data;
            return new ChartShape(workbook, shape);
        }
    }
}
