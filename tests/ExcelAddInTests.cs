/*
 * Tests the Excel add-in end to end by clicking its ribbon items and by playing the chart editor's
 * web page. Each test gets its own Excel application, a workbook saved in a new temp folder with
 * four cells, and an add-in started on the shared UI thread. A chart is a rectangle whose
 * AlternativeText holds chart JSON from Chart, linked to a range of this workbook. Tests post
 * clicks, wait for an editor form, send "paste" or "delete" messages as the page would, then check
 * the shapes, the clipboard and the calls recorded by PowerPoint's add-in.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExcelAddIn1;
using ExcelAddIn1.Model;
using Newtonsoft.Json.Linq;
using PowerPointAddIn4.ChartEditor;
using PowerPointAddIn4.ChartEditor.Model;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so tests never share the single UI
    /// thread at the same time.
    /// </summary>
    [Collection("ui")]
    public class ExcelAddInTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with a fresh Excel
        /// and add-in.
        /// </summary>
        private readonly Excel.Application _excel = new Excel.Application();
        private readonly Excel.Workbook _workbook;
        private readonly Excel.Worksheet _sheet;
        private readonly ThisAddIn _addIn;

        /// <summary>Excel's part: a saved workbook with cells, and the add-in started as Excel starts it.</summary>
        public ExcelAddInTests()
        {
            // A GUID folder gives each test its own workbook path, and Chart puts that path into
            // every link.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            _workbook = _excel.AddWorkbook(Path.Combine(folder, "Book1.xlsx"));
            _sheet = _workbook.ActiveSheet;
            _sheet.Cells["A1"] = "Jan";
            _sheet.Cells["B1"] = 10.0;
            _sheet.Cells["A2"] = "Feb";
            _sheet.Cells["B2"] = 20.0;
            _workbook.Save();
            // The add-in is built and started on the UI thread, where its ribbons and editor forms
            // live.
            _addIn = Ui.Invoke(() =>
            {
                var addIn = new ThisAddIn(_excel);
                addIn.Start();
                return addIn;
            });
        }

        /// <summary>
        /// Doubled braces produce literal braces, and values is appended as raw JSON only when
        /// given. For example, Chart("m1") is
        /// {"id":"m1","chartType":"bar","externalDataLink":{"type":"file","path":"&lt;workbook
        /// path&gt;","sheet":"Sheet1","range":"A1:B2"}}. Asserts compare exact strings, so the
        /// field order matters.
        /// </summary>
        private string Chart(string id, string range = "A1:B2", string values = null) =>
            $"{{\"id\":\"{id}\",\"chartType\":\"bar\",\"externalDataLink\":{{\"type\":\"file\",\"path\":\"{_workbook.FullName}\",\"sheet\":\"Sheet1\",\"range\":\"{range}\"{(values == null ? "" : ",\"values\":" + values)}}}}}";

        /// <summary>
        /// The default size of 200 by 100 matches the default size that Paste sends.
        /// </summary>
        private Excel.Shape AddChart(string data, float left = 100)
        {
            var shape = _sheet.Shapes.AddShape(Excel.MsoAutoShapeType.msoShapeRectangle, left, 50, 200, 100);
            shape.AlternativeText = data;
            return shape;
        }

        /// <summary>
        /// Recomputed on every access, it flattens every ribbon's tabs and groups into a single
        /// array of items.
        /// </summary>
        private Microsoft.Office.Tools.Ribbon.RibbonControl[] RibbonItems => _addIn.Ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).ToArray();

        /// <summary>
        /// Posting returns at once, so the test thread stays free to answer a message box that the
        /// click handler is still showing.
        /// </summary>
        private void Click(string name) => Ui.Post(RibbonItems.First(x => x.Name == name).PerformClick);

        /// <summary>
        /// Single throws unless the ribbons hold exactly one checkbox.
        /// </summary>
        private void SetCopyToPowerPoint() => RibbonItems.OfType<Microsoft.Office.Tools.Ribbon.RibbonCheckBox>().Single().Checked = true;

        /// <summary>
        /// The height is always 100. A null shapeName pastes a new chart instead of replacing a
        /// named shape.
        /// </summary>
        private static void Paste(Microsoft.Web.WebView2.Core.CoreWebView2 page, string shapeName, string data, float width = 200, string align = null, bool isMain = true) =>
            Ui.Send(page, "paste", new JObject { ["shapeName"] = shapeName, ["data"] = data, ["width"] = width, ["height"] = 100, ["align"] = align, ["isMainChart"] = isMain }.ToString());

        private static void CloseEditor(Microsoft.Web.WebView2.Core.CoreWebView2 page)
        {
            // Background editors have IsHidden set, so only the interactive window is closed.
            Ui.Invoke(() => Application.OpenForms.OfType<ChartEditorForm>().First(f => !f.IsHidden).Close());
            Ui.WaitUntil(() => !Application.OpenForms.OfType<ChartEditorForm>().Any(f => !f.IsHidden));
        }

        [Fact]
        public void NewChartAsksAboutUnsavedChangesThenPasteAddsItToTheSheet()
        {
            SetCopyToPowerPoint();
            // Changing B1 after the constructor's save leaves the workbook with unsaved changes,
            // which the click is expected to ask about.
            _sheet.Range["B1"].Value = 11.0;
            Click("newChart_btn");
            Ui.AnswerMessageBox(DialogResult.Yes);
            var page = Ui.OpenEditorPage();

            // The sheet starts with no shapes, so the pasted chart is the only one and Single
            // finds it.
            Paste(page, null, Chart("new1"));
            var shape = _sheet.Shapes.Single();
            Assert.Equal(Chart("new1"), shape.AlternativeText);
            // Because the checkbox is checked, the paste also puts the shape on the clipboard and
            // makes PowerPoint visible.
            Assert.Same(shape, Excel.Clipboard.Content);
            Assert.Equal(Microsoft.Office.Core.MsoTriState.msoTrue, _addIn.PowerPointApplication.Visible);
            CloseEditor(page);
        }

        [Fact]
        public void EditWithoutChartSelectedShowsMessageAndOpensNoEditor()
        {
            // The selection is a cell range, not a chart shape.
            _excel.Selection = _sheet.Range["A1:B2"];
            Click("editChart_btn");
            Ui.AnswerMessageBox(DialogResult.OK);
            Assert.Empty(Ui.Invoke(() => Application.OpenForms.OfType<ChartEditorForm>().ToArray()));
        }

        [Fact]
        public void EditingUpdatesTheChartAddsAlignedDependentAndTellsPowerPointOfLinkChanges()
        {
            var main = AddChart(Chart("m1"));
            var other = AddChart(Chart("o1"), 400);
            // PowerPoint is opened first so that link changes have a receiver that records them.
            Ui.Invoke(_addIn.OpenPowerPoint);
            main.Select();
            Click("editChart_btn");
            var page = Ui.OpenEditorPage();
            // Message 3 carries the edited chart and message 4 the list of charts, which includes
            // both shapes.
            Ui.WaitUntil(() => page.PostedMessages.Count >= 5);
            var posted = Ui.Posted(page);
            Assert.Equal(Chart("m1"), (string)JObject.Parse((string)posted[3]["data"])["data"]);
            var dependencies = JArray.Parse((string)posted[4]["data"]);
            Assert.Equal(new[] { main.Name, other.Name }, dependencies.Select(d => (string)d["shapeName"]));

            Paste(page, main.Name, Chart("m1", "A1:B3"), 250);
            Paste(page, null, Chart("o1", "A2:B2"));
            // Aligned right of the main chart, the dependent lands at 100 + 250 = 350, at main's
            // top of 50.
            Paste(page, null, Chart("d1"), 50, "right", false);

            Assert.Equal(Chart("m1", "A1:B3"), main.AlternativeText);
            Assert.Equal(250, main.Width);
            Assert.Equal(Chart("o1", "A2:B2"), other.AlternativeText);
            var dependent = _sheet.Shapes.Last();
            Assert.Equal(Chart("d1"), dependent.AlternativeText);
            Assert.Equal((350f, 50f), (dependent.Left, dependent.Top));
            // Only m1's range change is reported, as "updated", its id, the workbook path and the
            // sheet-qualified range.
            Assert.Equal(new[] { $"updated m1 {_workbook.FullName} Sheet1!A1:B3" }, _addIn.PowerPointApplication.AddIn.Calls);
            CloseEditor(page);

            Click("newChart_btn");
            page = Ui.OpenEditorPage();
            Paste(page, null, Chart("n1"));
            Assert.Equal(new[] { $"updated m1 {_workbook.FullName} Sheet1!A1:B3", $"updated n1 {_workbook.FullName} Sheet1!A1:B2" }, _addIn.PowerPointApplication.AddIn.Calls);
            CloseEditor(page);

            main.Select();
            Click("editChart_btn");
            page = Ui.OpenEditorPage();
            // Chart JSON without externalDataLink reports m1's link as deleted.
            Paste(page, main.Name, "{\"id\":\"m1\",\"chartType\":\"bar\"}");
            Assert.Equal($"deleted m1 {_workbook.FullName}", _addIn.PowerPointApplication.AddIn.Calls.Last());
            CloseEditor(page);
        }

        [Fact]
        public void UpdateFromLinkPutsTheEditedCellsIntoTheChart()
        {
            var shape = AddChart(Chart("u1", "B1:B2", "[[10.0],[20.0]]"));
            // The cell changes after the chart stored 20.0, so only an update can bring in 25.0.
            _sheet.Range["B2"].Value = 25.0;
            shape.Select();
            Click("updateChart_btn");

            // The update completes asynchronously, so the test polls for the new value.
            Ui.WaitUntil(() => shape.AlternativeText.Contains("25.0"));
            Assert.Equal(Chart("u1", "B1:B2", "[[10.0],[25.0]]"), shape.AlternativeText);
        }

        [Fact]
        public void SavingALinkedFileMarksTheChartOutOfSync()
        {
            ChartShape reported = null;
            // A later update that is not out of sync resets reported to null, so only the latest
            // state counts.
            _addIn.ChartController.ChartUpdated += chart => reported = chart.LinkSyncInfo.Status == ChartLinkSyncStatus.OutOfSync ? chart : null;
            Click("newChart_btn");
            var page = Ui.OpenEditorPage();
            Paste(page, null, Chart("s1", "B1:B2", "[[10.0],[20.0]]"));
            CloseEditor(page);

            Ui.Invoke(() =>
            {
                _sheet.Range["B1"].Value = 12.0;
                _workbook.Save();
            });
            // Waiting on a saved file needs longer than the default 15 seconds.
            Ui.WaitUntil(() => reported != null, 20000);
            Assert.Same(_sheet.Shapes.Single(), reported.Shape);
        }

        [Fact]
        public void DeleteFromTheEditorRemovesTheShapeByName()
        {
            var main = AddChart(Chart("m1"));
            var other = AddChart(Chart("o1"), 400);
            main.Select();
            Click("editChart_btn");
            var page = Ui.OpenEditorPage();

            // The delete message names the shape, and only that shape is removed.
            Ui.Send(page, "delete", new JObject { ["id"] = "o1", ["chartType"] = "bar", ["shapeName"] = other.Name }.ToString());
            Assert.Equal(new[] { main }, _sheet.Shapes);
            CloseEditor(page);
        }

        [Fact]
        public void CopyToPowerPointPutsTheChartOnTheClipboardAndOpensPowerPoint()
        {
            var shape = AddChart(Chart("c1"));
            // The chart is registered and copied directly, without going through the ribbon.
            var chart = _addIn.ExtendedApplication.ActiveWorkbook.ChartsService.GetAndRegister(_sheet, shape);
            Ui.Invoke(() => _addIn.ChartController.CopyToPowerPoint(chart));

            Assert.Same(shape, Excel.Clipboard.Content);
            Assert.Equal(Microsoft.Office.Core.MsoTriState.msoTrue, _addIn.PowerPointApplication.Visible);
        }

        [Fact]
        public void ClosingTheWorkbookClosesItsEditorsAndDisposesItsBackgroundEditor()
        {
            var shape = AddChart(Chart("w1", "B1:B2"));
            shape.Select();
            // The chart starts without values, and the update fills them from B1:B2.
            Click("updateChart_btn");
            Ui.WaitUntil(() => shape.AlternativeText.Contains("values"));
            Ui.Invoke(_addIn.OpenPowerPoint);
            Click("editChart_btn");
            var page = Ui.OpenEditorPage();

            // Another workbook's close leaves this one's editor open and its chart's links kept.
            Ui.Invoke(() => _excel.AddWorkbook(Path.Combine(Path.GetDirectoryName(_workbook.FullName), "Book2.xlsx")).Close());
            Paste(page, shape.Name, Chart("w1", "B1:B2", "[[1.0],[2.0]]"));
            Assert.Equal(Chart("w1", "B1:B2", "[[1.0],[2.0]]"), shape.AlternativeText);
            // Path and range stay the same, so PowerPoint is told nothing.
            Assert.Empty(_addIn.PowerPointApplication.AddIn.Calls);

            Ui.Invoke(_workbook.Close);
            // All ChartEditorForms count here, hidden ones too, so the background editor used by
            // the update must also be gone.
            Ui.WaitUntil(() => !Application.OpenForms.OfType<ChartEditorForm>().Any());
            Assert.Empty(_excel.Workbooks);
        }
    }
}
