/*
 * Builds the shape info the editor receives. It takes the name and size from an existing shape, or
 * a default size for a new chart, and the theme colours from the workbook.
 */
using PowerPointAddIn4.ChartEditor;
using Slider.Common.Utils;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Utils
{
    public static class CustomChartUtils
    {
        private const float DefaultWidth = 480;
        private const float DefaultHeight = 300;

        public static PowerPointShapeInfo GetShapeInfo(Excel.Shape shape, bool withColors)
        {
            // shape.Parent.Parent climbs from the shape to its worksheet and then to the workbook
            // to reach the theme; Colors stays null when withColors is false.
            return new PowerPointShapeInfo
            {
                ShapeName = shape.Name, Width = shape.Width, Height = shape.Height,
                Colors = withColors ? OfficeUtils.GetColorsFromColorScheme(shape.Parent.Parent.Theme.ThemeColorScheme) : null
            };
        }

        /// <summary>Shape info for a new chart: default size and the workbook's theme colours.</summary>
        public static PowerPointShapeInfo GetDefaultShapeInfo(Excel.Workbook workbook)
        {
            return new PowerPointShapeInfo
            {
                Width = DefaultWidth, Height = DefaultHeight, Colors = OfficeUtils.GetColorsFromColorScheme(workbook.Theme.ThemeColorScheme)
            };
        }
    }
}
