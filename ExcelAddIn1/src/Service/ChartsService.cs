/*
 * Caches one ChartShape per Excel shape, so each chart keeps a single wrapper and its LinkSyncInfo
 * across lookups. Lookup by name, enumeration of a sheet, search by chart id and creation all read
 * from or write to that cache.
 */
using System.Collections.Generic;
using System.Linq;
using ExcelAddIn1.Model;
using ExcelAddIn1.Service.Factory;
using ExcelAddIn1.Utils;
using PowerPointAddIn4.ChartEditor;
using PowerPointAddIn4.ChartEditor.Utils;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Service
{
    /// <summary>
    /// The charts of one workbook, each shape wrapped once.
    /// </summary>
    public class ChartsService
    {
        private readonly ExtendedWorkbook _workbook;
        private readonly Dictionary<Excel.Shape, ChartShape> _charts = new Dictionary<Excel.Shape, ChartShape>();

        public ChartsService(ExtendedWorkbook workbook)
        {
            _workbook = workbook;
        }

        public ChartShape GetAndRegister(Excel.Worksheet sheet, Excel.Shape shape)
        {
            if (!_charts.TryGetValue(shape, out var chart))
                _charts[shape] = chart = new ChartShape(_workbook, shape);
            return chart;
        }

        public ChartShape FindByName(Excel.Worksheet sheet, string name)
        {
            // The first shape with exactly that name wins; the result is null when none matches.
            var shape = sheet.Shapes.Cast<Excel.Shape>().FirstOrDefault(x => x.Name == name);
            return shape == null ? null : GetAndRegister(sheet, shape);
        }

        public IEnumerable<ChartShape> EnumerateSheetShapes(Excel.Worksheet sheet, bool onlyCharts)
        {
            // ToList registers every matching shape at once rather than lazily during enumeration.
            return sheet.Shapes.Cast<Excel.Shape>().Where(x => !onlyCharts || ExcelUtils.IsChart(x)).Select(x => GetAndRegister(sheet, x)).ToList();
        }

        /// <summary>The chart on any sheet with the same chart id as the data, or null.</summary>
        public ChartShape FindByChartData(OfficeChartData data)
        {
            var id = ChartUtils.GetId(data.Data);
            // Sheets are scanned in workbook order and the first chart whose JSON carries the same
            // id is returned, so when two copies of a chart exist, the one on the earlier sheet
            // wins.
            return _workbook.Workbook.Worksheets.Cast<Excel.Worksheet>().SelectMany(sheet => EnumerateSheetShapes(sheet, true))
                .FirstOrDefault(chart => ChartUtils.GetId(chart.GetData()) == id);
        }

        /// <summary>Adds the chart to the sheet; beside its parent when the data has a parent box and an Align.</summary>
        public ChartShape Create(Excel.Worksheet sheet, OfficeChartData data)
        {
            var chart = ChartShapeFactory.Create(_workbook, sheet, data);
            // RectangleF.IsEmpty is true when the width or height is zero or less. ParentRect is
            // not read from JSON, so unless the host sets it, the chart stays where the factory
            // placed it.
            if (!data.ParentRect.IsEmpty && !string.IsNullOrWhiteSpace(data.Align))
            {
                var position = ChartUtils.GetAlignedPosition(data);
                chart.Shape.Left = position.X;
                chart.Shape.Top = position.Y;
            }
            // The factory's wrapper replaces any cached entry for this shape.
            _charts[chart.Shape] = chart;
            return chart;
        }
    }
}
