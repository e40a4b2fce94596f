// Stand-in for Excel as the add-in's host: a window with one workbook (sample cells, saved to a file),
// the add-in started as Excel starts it, its ribbon, the active sheet's editable cells and its charts
// (selecting cells or a chart sets Excel's selection), Save and Close workbook.
// Start: mono ExcelHost.exe [folder for the workbook file]
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExcelAddIn1;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostForm : Form
    {
        private readonly Excel.Application _excel = new Excel.Application();
        private readonly ThisAddIn _addIn;
        /// <summary>
        /// Only A1:H20 of the sheet is shown (8 columns, 20 rows), so cells beyond it can be
        /// neither seen nor edited here, unlike Excel's scrolling sheet.
        /// </summary>
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ColumnCount = 8, RowCount = 20, AllowUserToAddRows = false };
        private readonly ListBox _charts = new ListBox { Dock = DockStyle.Right, Width = 330 };
        private readonly TextBox _log = new TextBox { Dock = DockStyle.Bottom, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };

        public HostForm(string workbookPath)
        {
            Width = 1100;
            Height = 650;
            // Centred, so that a background editor a window manager pulls partly on screen from
            // -2000,-2000 leaves the ribbon's buttons free.
            StartPosition = FormStartPosition.CenterScreen;
            var workbook = _excel.AddWorkbook(workbookPath);
            var sheet = workbook.ActiveSheet;
            object[,] sample = { { "Month", "Sales" }, { "Jan", 10.0 }, { "Feb", 20.0 }, { "Mar", 15.0 }, { "Apr", 30.0 } };
            for (var row = 0; row < sample.GetLength(0); row++)
                for (var column = 0; column < 2; column++)
                    sheet.Cells[Excel.Range.Name(row + 1, column + 1)] = sample[row, column];
            workbook.Save();

            for (var column = 0; column < _grid.ColumnCount; column++) _grid.Columns[column].HeaderText = Excel.Range.Name(1, column + 1).TrimEnd('1');
            for (var row = 0; row < _grid.RowCount; row++) _grid.Rows[row].HeaderCell.Value = (row + 1).ToString();
            _grid.CellEndEdit += OnCellEdited;
            _grid.SelectionChanged += (s, e) => SelectCells();
            _charts.SelectedIndexChanged += (s, e) => (_charts.SelectedItem as ChartItem)?.Shape.Select();
            Controls.Add(_grid);
            Controls.Add(_charts);
            Controls.Add(_log);
            Controls.Add(_ribbon);

            _addIn = new ThisAddIn(_excel);
            _addIn.Start();
            // Tabs and groups are flattened. Every item of every group becomes a button or check
            // box in one row, whereas Excel shows the tabs and their groups.
            foreach (var control in _addIn.Ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items))
                _ribbon.Controls.Add(RibbonControl(control));
            _ribbon.Controls.Add(Button("Save", () => _excel.ActiveWorkbook?.Save()));
            _ribbon.Controls.Add(Button("Close workbook", () => _excel.ActiveWorkbook?.Close()));
            _addIn.ChartController.ChartUpdated += chart => Log($"Chart updated: {chart.Shape.Name}, link status {chart.LinkSyncInfo.Status}");

            // The window picks up changes the add-in makes by polling every 500 ms, whereas Excel
            // redraws as soon as a cell or shape changes.
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) => ShowWorkbook();
            timer.Start();
            ShowWorkbook();
            FormClosed += (s, e) => _addIn.Stop();
        }

        [STAThread]
        public static void Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "excel-host");
            Directory.CreateDirectory(folder);
            Application.Run(new HostForm(Path.Combine(Path.GetFullPath(folder), "Book1.xlsx")));
        }

        private Control RibbonControl(RibbonControl control)
        {
            if (!(control is RibbonCheckBox checkBox)) return Button(control.Label, control.PerformClick);
            var box = new CheckBox { Text = checkBox.Label, AutoSize = true, Checked = checkBox.Checked };
            box.CheckedChanged += (s, e) =>
            {
                checkBox.Checked = box.Checked;
                checkBox.PerformClick();
            };
            return box;
        }

        private static Button Button(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }

        private void Log(string text) => _log.AppendText(text + Environment.NewLine);

        private void ShowWorkbook()
        {
            var sheet = _excel.ActiveSheet;
            Text = sheet == null ? "Excel (stand-in) - no workbook" : $"Excel (stand-in) - {sheet.Parent.FullName}{(sheet.Parent.Saved ? "" : " *")}";
            _grid.Enabled = sheet != null;
            if (!_grid.IsCurrentCellInEditMode)
                for (var row = 0; row < _grid.RowCount; row++)
                    for (var column = 0; column < _grid.ColumnCount; column++)
                        _grid[column, row].Value = sheet?.Range[Excel.Range.Name(row + 1, column + 1)].Value;

            var charts = sheet?.Shapes.Select(shape => new ChartItem(shape)).ToArray() ?? new ChartItem[0];
            if (charts.Select(x => x.ToString()).SequenceEqual(_charts.Items.Cast<object>().Select(x => x.ToString()))) return;
            _charts.Items.Clear();
            _charts.Items.AddRange(charts);
        }

        private void OnCellEdited(object sender, DataGridViewCellEventArgs e)
        {
            var text = _grid[e.ColumnIndex, e.RowIndex].Value?.ToString();
            // Typed text becomes a double if it parses as one and a string otherwise, and an empty
            // cell becomes null. Excel also turns formulas, dates and TRUE/FALSE into values of
            // their own.
            object value = string.IsNullOrEmpty(text) ? null : double.TryParse(text, out var number) ? number : (object)text;
            var sheet = _excel.ActiveSheet;
            if (sheet != null) sheet.Range[Excel.Range.Name(e.RowIndex + 1, e.ColumnIndex + 1)].Value = value;
        }

        private void SelectCells()
        {
            var sheet = _excel.ActiveSheet;
            var cells = _grid.SelectedCells.Cast<DataGridViewCell>().ToArray();
            if (sheet == null || cells.Length == 0) return;
            int top = cells.Min(c => c.RowIndex), left = cells.Min(c => c.ColumnIndex);
            int bottom = cells.Max(c => c.RowIndex), right = cells.Max(c => c.ColumnIndex);
            // A selection of scattered cells becomes the one rectangle that encloses them, whereas
            // Excel keeps each area separate.
            _excel.Selection = sheet.Range[Excel.Range.Name(top + 1, left + 1) + ":" + Excel.Range.Name(bottom + 1, right + 1)];
        }

        private class ChartItem
        {
            public readonly Excel.Shape Shape;
            private readonly string _text;

            public ChartItem(Excel.Shape shape)
            {
                Shape = shape;
                _text = $"{shape.Name} ({shape.Left:0},{shape.Top:0} {shape.Width:0}x{shape.Height:0}) {shape.AlternativeText}";
            }

            public override string ToString() => _text;
        }
    }
}
