/*
 * Declares the spreadsheet access a controller needs: the current selection, and the grid of cells
 * for a sheet and range, with each cell tagged with a kind.
 */
using System;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Utils;

namespace PowerPointAddIn4.ChartEditor.Excel
{
    public enum ExcelDataType
    {
        Boolean = 0,
        Number = 1,
        Error = 2,
        String = 3,
        Date = 4,
        Empty = 5,
    }

    public interface IExcelAdapter
    {
        SpreadsheetDataLink GetSelection();
        CellObject[][] GetData(SpreadsheetDataLink link);
    }
}
