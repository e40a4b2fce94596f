/*
 * Reads the active Excel selection as a sheet name and address, and reads a linked range back cell
 * by cell, tagging each value with the type the editor expects.
 */
using System;
using System.Linq;
using PowerPointAddIn4.ChartEditor.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Service
{
    /// <summary>
    /// Gives the editor the selection and the cells of the active workbook.
    /// </summary>
    public class ExcelAdapter : IExcelAdapter
    {
        private static Excel.Application Application => Globals.ThisAddIn.Application;

        public SpreadsheetDataLink GetSelection()
        {
            Excel.Range range = Application.Selection;
            // Address gives the absolute A1 form, such as $B$2:$C$4.
            return new SpreadsheetDataLink { Sheet = range.Worksheet.Name, Range = range.Address };
        }

        public CellObject[][] GetData(SpreadsheetDataLink link)
        {
            // First throws when the active workbook has no sheet with that name.
            var sheet = Application.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().First(x => x.Name == link.Sheet);
            Excel.Range range = sheet.Range[link.Range];
            // Rows and columns are 1-based; a B2:C4 range yields 3 arrays of 2 cells each, row by
            // row.
            return Enumerable.Range(1, range.Rows.Count)
                .Select(row => Enumerable.Range(1, range.Columns.Count).Select(column => ToCell((object)range.Cells[row, column].Value)).ToArray())
                .ToArray();
        }

        private static CellObject ToCell(object value)
        {
            ExcelDataType type;
            switch (value)
            {
                case null: type = ExcelDataType.Empty; break;
                case bool _: type = ExcelDataType.Boolean; break;
                case string _: type = ExcelDataType.String; break;
                case DateTime _: type = ExcelDataType.Date; break;
                // Excel gives a cell's error (#N/A, #DIV/0!) as an Int32 code.
                case int _: type = ExcelDataType.Error; break;
                // Anything else, such as the double that Excel returns for a number, is treated as
                // Number.
                default: type = ExcelDataType.Number; break;
            }
            return new CellObject { Value = value, Type = type };
        }
    }
}
