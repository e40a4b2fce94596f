using System;
using ExcelAddIn1.Service;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Model
{
    /// <summary>
    /// A workbook with the id that its background editor is kept under and its charts.
    /// </summary>
    public class ExtendedWorkbook
    {
        public Excel.Workbook Workbook { get; }
        public Guid Guid { get; } = Guid.NewGuid();
        public ChartsService ChartsService { get; }

        public ExtendedWorkbook(Excel.Workbook workbook)
        {
            Workbook = workbook;
            ChartsService = new ChartsService(this);
        }
    }
}
