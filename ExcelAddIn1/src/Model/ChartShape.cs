/*
 * Wraps one Excel shape as a chart whose JSON lives in the shape's alternative text. Reads and
 * writes go straight to that text, so Links is parsed again on every access, and LinkSyncInfo is
 * the only state the wrapper itself keeps.
 */
using PowerPointAddIn4.ChartEditor;
using PowerPointAddIn4.ChartEditor.Interfaces;
using PowerPointAddIn4.ChartEditor.Model;
using PowerPointAddIn4.ChartEditor.Utils;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Model
{
    /// <summary>
    /// A chart on a sheet: a shape that keeps the chart JSON in its alternative text.
    /// </summary>
    public class ChartShape : IChartShape<Excel.Shape>
    {
        public Excel.Shape Shape { get; }
        public ExtendedWorkbook Workbook { get; }
        public ChartLinkSyncInfo LinkSyncInfo { get; } = new ChartLinkSyncInfo();
        public DataLinkWithId[] Links => ChartUtils.GetDataLinks(GetData());

        public ChartShape(ExtendedWorkbook workbook, Excel.Shape shape)
        {
            Workbook = workbook;
            Shape = shape;
        }

        public string GetData() => Shape.AlternativeText;

        public void Update(OfficeChartData data) => Shape.AlternativeText = data.Data;

        public void SetLinkSyncStatus(string status) => LinkSyncInfo.Update(status);

        public void Delete() => Shape.Delete();

        /// <summary>
        /// Reading Name from a shape that Excel has removed throws; the catch reports that case as
        /// deleted, and a null name counts as deleted too.
        /// </summary>
        public bool IsDeleted()
        {
            try
            {
                return Shape.Name == null;
            }
            catch
            {
                return true;
            }
        }
    }
}
