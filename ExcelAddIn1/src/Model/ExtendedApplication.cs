/*
 * Hands out one ExtendedWorkbook per Excel workbook, created on first request. The entry is
 * dropped when Excel is about to close the workbook, and WorkbookClosed then passes that wrapper
 * to subscribers.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn1.Model
{
    public class ExtendedApplication
    {
        private readonly Dictionary<Excel.Workbook, ExtendedWorkbook> _workbooks = new Dictionary<Excel.Workbook, ExtendedWorkbook>();

        public Excel.Application Application { get; }

        public event Action<ExtendedWorkbook> WorkbookClosed;

        public ExtendedApplication(Excel.Application application)
        {
            Application = application;
            Application.WorkbookBeforeClose += OnWorkbookBeforeClose;
        }

        /// <summary>
        /// Null when Excel has no active workbook.
        /// </summary>
        public ExtendedWorkbook ActiveWorkbook => Get(Application.ActiveWorkbook);

        private ExtendedWorkbook Get(Excel.Workbook workbook)
        {
            if (workbook == null) return null;
            if (!_workbooks.TryGetValue(workbook, out var extended))
                _workbooks[workbook] = extended = new ExtendedWorkbook(workbook);
            return extended;
        }

        private void OnWorkbookBeforeClose(Excel.Workbook workbook, ref bool cancel)
        {
            // Get runs before Remove, so a workbook that was never asked for still yields a
            // wrapper for the event; asking again after the close builds a fresh wrapper with a
            // new Guid.
            var extended = Get(workbook);
            _workbooks.Remove(workbook);
            WorkbookClosed?.Invoke(extended);
        }
    }
}
