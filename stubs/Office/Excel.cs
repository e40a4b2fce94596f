// Stand-in for Microsoft.Office.Interop.Excel, in memory: workbooks with sheets, typed cells and ranges
// with A1 addresses, shapes, the selection, Saved and Save to a file, and a close that raises the
// application's before-close event. Only the members this project calls (and its host stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1
    }

    public class Application
    {
        public List<Workbook> Workbooks { get; } = new List<Workbook>();
        public Workbook ActiveWorkbook { get; set; }
        public Worksheet ActiveSheet => ActiveWorkbook?.ActiveSheet;

        /// <summary>A Range when cells are selected, a ShapeSelection when shapes are, or null.</summary>
        public dynamic Selection { get; set; }

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        public Workbook AddWorkbook(string fullName)
        {
            var workbook = new Workbook(this, fullName);
            Workbooks.Add(workbook);
            ActiveWorkbook = workbook;
            return workbook;
        }

        internal bool BeforeClose(Workbook workbook)
        {
            var cancel = false;
            WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            return !cancel;
        }
    }

    public class Workbook
    {
        internal Workbook(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            Worksheets.Add(new Worksheet(this, "Sheet1"));
        }

        public Application Application { get; }
        public string FullName { get; }
        public bool Saved { get; set; } = true;
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();
        /// <summary>
        /// This is always the first sheet, whereas Excel returns whichever sheet is active.
        /// </summary>
        public Worksheet ActiveSheet => Worksheets[0];
        public OfficeTheme Theme { get; } = new OfficeTheme();

        /// <summary>Writes every sheet's cells to FullName as tab-separated text.</summary>
        public void Save()
        {
            File.WriteAllLines(FullName, Worksheets.SelectMany(sheet => sheet.Cells.Select(c => $"{sheet.Name}\t{c.Key}\t{c.Value}")));
            Saved = true;
        }

        public void Close()
        {
            if (!Application.BeforeClose(this)) return;
            Application.Workbooks.Remove(this);
            // Unsaved changes are dropped without a prompt, whereas Excel, with alerts on, asks
            // whether to save before closing.
            Application.ActiveWorkbook = Application.Workbooks.LastOrDefault();
            Application.Selection = null;
        }
    }

    public class OfficeTheme
    {
        /// <summary>
        /// These are fixed colours, the same for every workbook. In Excel they come from the theme
        /// of the workbook.
        /// </summary>
        public ThemeColorScheme ThemeColorScheme { get; } = new ThemeColorScheme(
            0x000000, 0xFFFFFF, 0x7A4A1F, 0xE1E8EE, 0xC47244, 0x317DED, 0xA5A5A5, 0x00C0FF, 0xC67245, 0x47AD70, 0xC16305, 0x7F4F95);
    }

    public class Worksheet
    {
        internal Worksheet(Workbook parent, string name)
        {
            Parent = parent;
            Name = name;
            Shapes = new Shapes(this);
            Range = new SheetRanges(this);
        }

        public Workbook Parent { get; }
        public string Name { get; set; }
        public Shapes Shapes { get; }
        public SheetRanges Range { get; }

        /// <summary>Cell values by A1 address ("B2"): null, double, string, bool or DateTime.</summary>
        public Dictionary<string, object> Cells { get; } = new Dictionary<string, object>();
    }

    public class SheetRanges
    {
        private readonly Worksheet _sheet;

        internal SheetRanges(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Range this[string address]
        {
            get
            {
                // Only A1-style cells and spans such as A1:B2 are read. A whole column such as
                // A:A, or a defined name, makes int.Parse in Range.Parse throw FormatException,
                // whereas Excel accepts both.
                var parts = address.Replace("$", "").Split(':');
                var (row, column) = Range.Parse(parts[0]);
                var (lastRow, lastColumn) = Range.Parse(parts.Last());
                return new Range(_sheet, row, column, lastRow - row + 1, lastColumn - column + 1);
            }
        }
    }

    public class RangeAxis
    {
        public int Count { get; internal set; }
    }

    public class Range
    {
        private readonly int _row, _column;

        public Range(Worksheet worksheet, int row, int column, int rows, int columns)
        {
            Worksheet = worksheet;
            _row = row;
            _column = column;
            Rows = new RangeAxis { Count = rows };
            Columns = new RangeAxis { Count = columns };
        }

        public Worksheet Worksheet { get; }
        public RangeAxis Rows { get; }
        public RangeAxis Columns { get; }
        /// <summary>
        /// The address has no dollar signs: a single cell gives "B2", whereas Excel's Address gives
        /// "$B$2" by default.
        /// </summary>
        public string Address => Rows.Count == 1 && Columns.Count == 1 ? Name(_row, _column) : Name(_row, _column) + ":" + Name(_row + Rows.Count - 1, _column + Columns.Count - 1);

        /// <summary>The cells of this range, 1-based from its top left cell.</summary>
        public CellIndexer Cells => new CellIndexer(this);

        /// <summary>The value of the top left cell.</summary>
        public object Value
        {
            // Reading and writing touch only the top left cell. Excel reads a multi-cell range as
            // a two-dimensional array and writes a single value into every cell of the range.
            get => Worksheet.Cells.TryGetValue(Name(_row, _column), out var value) ? value : null;
            set
            {
                Worksheet.Cells[Name(_row, _column)] = value;
                Worksheet.Parent.Saved = false;
            }
        }

        public class CellIndexer
        {
            private readonly Range _range;

            internal CellIndexer(Range range)
            {
                _range = range;
            }

            public Range this[int row, int column] => new Range(_range.Worksheet, _range._row + row - 1, _range._column + column - 1, 1, 1);
        }

        public static string Name(int row, int column)
        {
            var letters = "";
            for (var c = column; c > 0; c = (c - 1) / 26) letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row;
        }

        internal static (int row, int column) Parse(string cell)
        {
            var match = Regex.Match(cell.ToUpperInvariant(), "^([A-Z]+)([0-9]+)$");
            var column = match.Groups[1].Value.Aggregate(0, (sum, letter) => sum * 26 + letter - 'A' + 1);
            return (int.Parse(match.Groups[2].Value), column);
        }
    }

    public class Shapes : List<Shape>
    {
        private readonly Worksheet _sheet;
        private int _created;

        internal Shapes(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Shape AddShape(MsoAutoShapeType type, float left, float top, float width, float height)
        {
            var shape = new Shape(_sheet) { Name = "Rectangle " + ++_created, Left = left, Top = top, Width = width, Height = height };
            Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        private string _name;

        internal Shape(Worksheet parent)
        {
            Parent = parent;
        }

        public Worksheet Parent { get; }
        private bool Deleted { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string AlternativeText { get; set; }

        /// <summary>Like a COM object whose shape is gone, a deleted shape throws when used.</summary>
        public string Name
        {
            get => Deleted ? throw new InvalidOperationException("The shape was deleted") : _name;
            set => _name = value;
        }

        /// <summary>Puts the shape on the stand-in clipboard.</summary>
        public void Copy() => Clipboard.Content = this;

        public void Delete()
        {
            Parent.Shapes.Remove(this);
            Deleted = true;
        }

        public void Select() => Parent.Parent.Application.Selection = new ShapeSelection { ShapeRange = new ShapeRange { this } };
    }

    public class ShapeRange : List<Shape>
    {
    }

    /// <summary>What Selection is while shapes are selected.</summary>
    public class ShapeSelection
    {
        public ShapeRange ShapeRange { get; set; }
    }

    /// <summary>The stand-in clipboard: what Copy put there last.</summary>
    public static class Clipboard
    {
        public static object Content { get; set; }
    }
}
