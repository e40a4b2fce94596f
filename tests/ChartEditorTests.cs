/*
 * Drives the chart editor controllers end to end through the in-process WebView2 console, and
 * checks the pure chart helpers beside them. RecordingShapes and SheetAdapter fill the shapes and
 * spreadsheet roles with plain lists and fixed cells, so each test can read back what the editor
 * did. Each editor test opens an editor for LinkedChart and waits for the five setup messages the
 * host posts to the page. It then sends page messages, reads the host's replies in posting order,
 * and closes the window at the end. Background editors are keyed by a fresh workbook id and
 * released through the factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerPointAddIn4.ChartEditor;
using PowerPointAddIn4.ChartEditor.Excel;
using PowerPointAddIn4.ChartEditor.Model;
using PowerPointAddIn4.ChartEditor.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Records the controller's calls instead of changing slides, so asserts can read each upserted
    /// chart and each deleted one in call order.
    /// </summary>
    public class RecordingShapes : IShapesController
    {
        public readonly List<OfficeChartData> Upserted = new List<OfficeChartData>();
        public readonly List<MinimalChartData> Deleted = new List<MinimalChartData>();
        public void Upsert(ChartEditorControllerBase editor, OfficeChartData data) => Upserted.Add(data);
        public void Delete(ChartEditorControllerBase editor, MinimalChartData data) => Deleted.Add(data);
    }

    public class SheetAdapter : IExcelAdapter
    {
        /// <summary>
        /// Public and mutable so a test can change a cell between two link checks; two rows, each a
        /// text label followed by a number.
        /// </summary>
        public object[][] Cells = { new object[] { "a", 1.0 }, new object[] { "b", 2.0 } };
        /// <summary>
        /// The selection is fixed, so a requestSheetSelection reply always carries Sheet1 A1:B2,
        /// whatever the page asked.
        /// </summary>
        public SpreadsheetDataLink GetSelection() => new SpreadsheetDataLink { Sheet = "Sheet1", Range = "A1:B2" };
        /// <summary>
        /// Any sheet but Sheet1 throws with the sheet name in the message, which the editor test
        /// expects back as an error reply. Strings get type String and every other value Number; in
        /// the reply these show as t 3 and t 1.
        /// </summary>
        public CellObject[][] GetData(SpreadsheetDataLink link) => link.Sheet != "Sheet1" ? throw new InvalidOperationException("No sheet " + link.Sheet) :
            Cells.Select(row => row.Select(v => new CellObject { Value = v, Type = v is string ? ExcelDataType.String : ExcelDataType.Number }).ToArray()).ToArray();
    }

    /// <summary>
    /// Every class marked Collection("ui") joins this one collection, which xUnit runs without
    /// parallel tests, so editors on the shared UI thread and the per-workbook background registry
    /// are used by one test at a time.
    /// </summary>
    [CollectionDefinition("ui", DisableParallelization = true)]
    public class UiCollection
    {
    }

    [Collection("ui")]
    public class ChartEditorTests
    {
        /// <summary>
        /// Chart id c1 with a file link to Sheet1 A1:B2, the sheet SheetAdapter serves; with Sheet1
        /// replaced by Missing, the same link makes the adapter throw.
        /// </summary>
        private const string LinkedChart = "{\"id\":\"c1\",\"chartType\":\"bar\",\"externalDataLink\":{\"type\":\"file\",\"path\":\"/tmp/book.xlsx\",\"sheet\":\"Sheet1\",\"range\":\"A1:B2\"}}";
        private static readonly PowerPointShapeInfo ShapeInfo = new PowerPointShapeInfo { ShapeName = "Chart 1", Width = 300, Height = 200 };

        public ChartEditorTests()
        {
            // The host keeps its UI thread before any editor is asked for.
            Ui.Invoke(() => { });
        }

        /// <summary>
        /// Builds an Excel editor for LinkedChart with one dependency and opens it. Returns the
        /// editor and its core once the host has posted the whole setup: configuration, fonts,
        /// userInfo, chart and dependencies.
        /// </summary>
        private static (ChartEditorControllerExcel, Microsoft.Web.WebView2.Core.CoreWebView2) OpenEditor(RecordingShapes shapes)
        {
            var editor = Ui.Invoke(() => ChartEditorControllerFabric.GetControllerExcel(shapes, ShapeInfo, LinkedChart, new SheetAdapter()));
            // This single dependency becomes the fifth setup message, dependencies.
            Ui.Invoke(() => editor.SetDependenciesInfo(new[] { new OfficeChartData { ShapeName = "Chart 2", Data = "{}" } }));
            Ui.Post(editor.Open);
            var page = Ui.Page(editor);
            // PostedMessages holds only host posts; the page's loaded message from Navigate goes
            // through WebMessageReceived and is not counted in the five.
            Ui.WaitUntil(() => page.PostedMessages.Count >= 5);
            return (editor, page);
        }

        /// <summary>
        /// Closes the editor window as a user would and returns only after the controller raises
        /// Closed; the handler is attached before closing so the event cannot be missed.
        /// </summary>
        private static void CloseFromWindow(ChartEditorControllerExcel editor)
        {
            var closed = false;
            editor.Closed += _ => closed = true;
            Ui.Invoke(() => Ui.View(editor).Close());
            Ui.WaitUntil(() => closed);
        }

        [Fact]
        public void EditorGetsItsSetupAfterLoadedAndClosesThroughThePage()
        {
            var (editor, page) = OpenEditor(new RecordingShapes());

            var posted = Ui.Posted(page);
            // The data of each message is itself a JSON string, which is why config and chart are
            // parsed a second time.
            Assert.Equal(new[] { "configuration", "fonts", "userInfo", "chart", "dependencies" }, posted.Select(m => (string)m["type"]));
            var config = JObject.Parse((string)posted[0]["data"]);
            // The Excel controller reports isExcel true, while a background controller built
            // without an adapter reports false.
            Assert.True((bool)config["isExcel"]);
            Assert.False((bool)config["isBackground"]);
            Assert.Equal("none", (string)config["authType"]);
            Assert.Equal("token", (string)config["credentialsType"]);
            var chart = JObject.Parse((string)posted[3]["data"]);
            Assert.Equal("Chart 1", (string)chart["shapeInfo"]["shapeName"]);
            // The chart message passes the shape info and the raw chart JSON through unchanged.
            Assert.Equal(LinkedChart, (string)chart["data"]);

            CloseFromWindow(editor);
            // Closing the window posts closingWindow to the page as the last message and leaves
            // the window not visible.
            Assert.Equal("closingWindow", (string)Ui.Posted(page).Last()["type"]);
            Assert.False(Ui.Invoke(() => Ui.View(editor).Visible));
        }

        [Fact]
        public void EditorActionsReachTheShapesControllerAndSheetRequestsAreAnswered()
        {
            var shapes = new RecordingShapes();
            var (editor, page) = OpenEditor(shapes);

            // The paste data reaches Upsert as OfficeChartData with width 120.5 and align left;
            // the delete data reaches Delete with shapeName Chart 2.
            Ui.Send(page, "paste", "{\"shapeName\":\"Chart 1\",\"data\":\"{}\",\"width\":120.5,\"height\":80,\"align\":\"left\",\"isMainChart\":false}");
            Ui.Send(page, "delete", "{\"id\":\"c2\",\"chartType\":\"pie\",\"shapeName\":\"Chart 2\"}");
            // The third argument is a request id that the matching reply carries back.
            Ui.Send(page, "requestSheetSelection", "", "sel-1");
            Ui.Send(page, "requestSheetData", "{\"sheet\":\"Sheet1\",\"range\":\"A1:B2\"}", "data-1");
            // The missing sheet makes the adapter throw; the editor answers with an error reply
            // instead of the test seeing an exception.
            Ui.Send(page, "requestSheetData", "{\"sheet\":\"Missing\",\"range\":\"A1\"}", "data-2");

            Assert.Equal(120.5f, shapes.Upserted.Single().Width);
            Assert.Equal("left", shapes.Upserted.Single().Align);
            Assert.Equal("Chart 2", shapes.Deleted.Single().ShapeName);
            // Skip(5) drops the setup messages. Exactly three replies remain, so paste and delete
            // post nothing back.
            var replies = Ui.Posted(page).Skip(5).ToArray();
            Assert.Equal(new[] { "sheetSelection", "sheetData", "error" }, replies.Select(m => (string)m["type"]));
            Assert.Equal(new[] { "sel-1", "data-1", "data-2" }, replies.Select(m => (string)m["id"]));
            Assert.Equal("No sheet Missing", (string)replies[2]["data"]);
            // The selection reply is the adapter's link with lower-case sheet and range keys.
            Assert.Equal("{\"sheet\":\"Sheet1\",\"range\":\"A1:B2\"}", (string)replies[0]["data"]);
            // Each cell becomes v and t: "a" gives t 3 and 1.0 gives t 1, and numbers keep their
            // .0 in the text.
            Assert.Equal("[[{\"v\":\"a\",\"t\":3},{\"v\":1.0,\"t\":1}],[{\"v\":\"b\",\"t\":3},{\"v\":2.0,\"t\":1}]]", (string)replies[1]["data"]);

            // A page error makes the host show a form with this Russian caption. The test finds it
            // by title among the open forms and closes it before closing the editor.
            Ui.Post(() => page.PostFromPage("{\"type\":\"error\",\"data\":\"editor broke\"}"));
            Ui.WaitUntil(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == "Что-то пошло не так"));
            Ui.Invoke(() => Application.OpenForms.Cast<Form>().First(f => f.Text == "Что-то пошло не так").Close());
            CloseFromWindow(editor);
        }

        [Fact]
        public void EditorSendsItsSetupAgainAfterTheWebProcessFails()
        {
            var (editor, page) = OpenEditor(new RecordingShapes());

            // FailProcess raises ProcessFailed with RenderProcessExited, and the editor answers by
            // posting its setup again.
            Ui.Invoke(page.FailProcess);
            // Nine is the five first setup messages plus four resent ones, because the resend has
            // no dependencies message.
            Ui.WaitUntil(() => page.PostedMessages.Count >= 9);
            Assert.Equal(new[] { "configuration", "fonts", "userInfo", "chart" }, Ui.Posted(page).Skip(5).Select(m => (string)m["type"]));
            CloseFromWindow(editor);
        }

        [Fact]
        public void BackgroundEditorUpdatesAndChecksLinkedChartsPerWorkbook()
        {
            // A fresh workbook id keeps this editor apart from background editors made by other
            // tests.
            var workbook = Guid.NewGuid();
            var adapter = new SheetAdapter();
            var editor = ChartEditorControllerFabric.GetBackgroundController(workbook, new RecordingShapes(), adapter);
            // The factory keeps one background editor per workbook id, so a second call returns it
            // even with null shapes and adapter.
            Assert.Same(editor, ChartEditorControllerFabric.GetBackgroundController(workbook, null, null));

            OfficeChartData updated = null;
            var failed = false;
            // The callback gets the updated OfficeChartData, or null when the chart text cannot be
            // read; both updates are waited for together.
            editor.UpdateChart(ShapeInfo, LinkedChart, true, data => updated = data);
            editor.UpdateChart(ShapeInfo, "not a chart", true, data => failed = data == null);
            Ui.WaitUntil(() => updated != null && failed);
            Assert.Equal("Chart 1", updated.ShapeName);
            var link = JObject.Parse(updated.Data)["externalDataLink"];
            // The update fills externalDataLink.values with the adapter's cell values only, with
            // the types dropped: [["a",1.0],["b",2.0]].
            Assert.Equal("[[\"a\",1.0],[\"b\",2.0]]", link["values"].ToString(Formatting.None));

            var statuses = new List<string>();
            // Unchanged cells give no_changes, cell [1][1] set to 5.0 gives changed, and an
            // unreadable sheet gives unknown; each check finishes before the next, so statuses
            // keep call order.
            editor.CheckLinkChange(updated.Data, statuses.Add);
            Ui.WaitUntil(() => statuses.Count == 1);
            adapter.Cells[1][1] = 5.0;
            editor.CheckLinkChange(updated.Data, statuses.Add);
            Ui.WaitUntil(() => statuses.Count == 2);
            editor.CheckLinkChange(LinkedChart.Replace("Sheet1", "Missing"), statuses.Add);
            Ui.WaitUntil(() => statuses.Count == 3);
            Assert.Equal(new[] { "no_changes", "changed", "unknown" }, statuses);

            var page = Ui.Page(editor);
            // Disposing hides the window and removes the editor from the registry, so the next
            // call builds a new one, which is disposed again at the end.
            ChartEditorControllerFabric.DisposeBackgroundEditor(workbook);
            Assert.False(Ui.Invoke(() => Ui.View(editor).Visible));
            Assert.NotSame(editor, ChartEditorControllerFabric.GetBackgroundController(workbook, null, null));
            ChartEditorControllerFabric.DisposeBackgroundEditor(workbook);
        }

        [Fact]
        public void BackgroundEditorWithoutAdapterAnswersNullAndLinkStatusIsUnknown()
        {
            var workbook = Guid.NewGuid();
            var editor = ChartEditorControllerFabric.GetBackgroundController(workbook, new RecordingShapes(), null);
            string status = null;
            editor.CheckLinkChange(LinkedChart, s => status = s);
            Ui.WaitUntil(() => status != null);

            Assert.Equal("unknown", status);
            var page = Ui.Page(editor);
            // With no adapter to read from, the single sheetData reply carries the text null.
            var reply = Ui.Posted(page).Single(m => (string)m["type"] == "sheetData");
            Assert.Equal("null", (string)reply["data"]);
            Assert.False((bool)JObject.Parse((string)Ui.Posted(page)[0]["data"])["isExcel"]);
            ChartEditorControllerFabric.DisposeBackgroundEditor(workbook);
        }
    }

    public class ChartRulesTests
    {
        /// <summary>
        /// Two data controllers: l has a file link and r has none.
        /// </summary>
        private const string Butterfly = "{\"chartType\":\"ButterflyChart\",\"dataControllers\":[{\"id\":\"l\",\"externalDataLink\":{\"type\":\"file\",\"path\":\"/a.xlsx\",\"sheet\":\"S\",\"range\":\"A1\"}},{\"id\":\"r\"}]}";

        [Fact]
        public void ChartIdsAndLinksForPlainAndButterflyCharts()
        {
            // A plain chart's id is its id field, while a butterfly chart joins its controllers'
            // ids in order, so "l" + "r" gives "lr".
            Assert.Equal("c1", ChartUtils.GetId("{\"id\":\"c1\",\"chartType\":\"bar\"}"));
            Assert.Equal("lr", ChartUtils.GetId(Butterfly));
            // A chart without an id gets a different id on each call, and one without chartType
            // throws NullReferenceException.
            Assert.NotEqual(ChartUtils.GetId("{\"chartType\":\"bar\"}"), ChartUtils.GetId("{\"chartType\":\"bar\"}"));
            Assert.Throws<NullReferenceException>(() => ChartUtils.GetId("{\"id\":\"x\"}"));

            // UpdateID gives each butterfly controller a fresh Guid and adds no top-level id.
            var renewed = JObject.Parse(ChartUtils.UpdateID(Butterfly));
            Assert.All(renewed["dataControllers"], c => Assert.True(Guid.TryParse((string)c["id"], out _)));
            Assert.Null(renewed["id"]);

            // GetDataLinks returns one entry per controller, holding the controller's id and its
            // link or null. Empty text gives no entries, and a plain chart gives one entry with a
            // null Link.
            var links = ChartUtils.GetDataLinks(Butterfly);
            Assert.Equal(new[] { "l", "r" }, links.Select(l => l.Guid));
            Assert.True(ChartUtils.IsValidFileLink(links[0].Link));
            Assert.False(ChartUtils.IsValidFileLink(links[1].Link));
            Assert.Empty(ChartUtils.GetDataLinks(""));
            Assert.Null(ChartUtils.GetDataLinks("{\"id\":\"p\",\"chartType\":\"pie\"}").Single().Link);
            // A link of type url is not a valid file link, even when it has a path.
            Assert.False(ChartUtils.IsValidFileLink(new DataLink { Type = "url", Path = "/a" }));
        }

        [Fact]
        public void AlignedPositionIsOutsideTheParentOnItsSide()
        {
            // Parent at (100,100), 200x80, chart 50x20. Left: x = 100 - 50 = 50, y = 100 + (80 -
            // 20) / 2 = 130. Right: x = 100 + 200 = 300. Bottom: x = 100 + (200 - 50) / 2 = 175, y
            // = 180. Top and middle: y = 100 - 20 = 80.
            var data = new OfficeChartData { Width = 50, Height = 20, ParentRect = new System.Drawing.RectangleF(100, 100, 200, 80) };
            var expected = new Dictionary<string, System.Drawing.PointF>
            {
                { "left", new System.Drawing.PointF(50, 130) }, { "right", new System.Drawing.PointF(300, 130) },
                { "bottom", new System.Drawing.PointF(175, 180) }, { "top", new System.Drawing.PointF(175, 80) }, { "middle", new System.Drawing.PointF(175, 80) },
            };
            foreach (var pair in expected)
            {
                data.Align = pair.Key;
                Assert.Equal(pair.Value, ChartUtils.GetAlignedPosition(data));
            }
        }

        [Fact]
        public void LinkSyncStatusAndLinkEquality()
        {
            // In this sequence Update returns false for unknown and for null, which leave Status
            // unchanged. It returns true for changed, no_changes and error, which set OutOfSync,
            // Synced and Error.
            var info = new ChartLinkSyncInfo();
            Assert.False(info.Update("unknown"));
            Assert.True(info.Update("changed"));
            Assert.Equal(ChartLinkSyncStatus.OutOfSync, info.Status);
            Assert.True(info.Update("no_changes"));
            Assert.Equal(ChartLinkSyncStatus.Synced, info.Status);
            Assert.False(info.Update(null));
            Assert.Equal(ChartLinkSyncStatus.Synced, info.Status);
            Assert.True(info.Update("error"));
            Assert.Equal(ChartLinkSyncStatus.Error, info.Status);

            // IsEquals compares path, sheet and range, ignores Type, and is false for null.
            var link = new DataLink { Path = "/a.xlsx", Sheet = "S", Range = "A1" };
            Assert.True(link.IsEquals(new DataLink { Type = "other", Path = "/a.xlsx", Sheet = "S", Range = "A1" }));
            Assert.False(link.IsEquals(new DataLink { Path = "/a.xlsx", Sheet = "S", Range = "A2" }));
            Assert.False(link.IsEquals(null));
        }

        [Fact]
        public void EditorFilesAreUnpackedBesideTheAssembly()
        {
            // The runtimes folder is deleted first, so the first call must unpack it.
            var runtimes = FileUtils.GetAbsolutePath("runtimes");
            if (Directory.Exists(runtimes)) Directory.Delete(runtimes, true);

            FileUtils.EnsureWebSideAvailable();
            Assert.True(Directory.Exists(Path.Combine(runtimes, "win-x64", "native")));
            // A file added after unpacking survives a second call, so existing folders are not
            // rebuilt.
            File.WriteAllText(Path.Combine(runtimes, "win-x64", "native", "kept.txt"), "");
            FileUtils.EnsureWebSideAvailable();
            Assert.True(File.Exists(Path.Combine(runtimes, "win-x64", "native", "kept.txt")));
            Assert.True(File.Exists(FileUtils.GetAbsolutePath("ChartEditorWeb/index.html")));

            // An uninstall entry of the add-in without its folder leaves the editor files beside the assembly.
            const string uninstall = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{51C770E5-567F-418A-866E-4068819B3633}";
            // Counts Application log entries with the editor's Russian copy-failure text; gives 0
            // when that log does not exist.
            Func<int> failures = () => !System.Diagnostics.EventLog.Exists("Application") ? 0 : new System.Diagnostics.EventLog("Application").Entries.Cast<System.Diagnostics.EventLogEntry>().Count(e => e.Message.Contains("Не удалось скопировать файлы редактора"));
            var failed = failures();
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(uninstall).Dispose();
            try
            {
                FileUtils.EnsureWebSideAvailable();
                Assert.Equal(failed, failures());
            }
            finally
            {
                // Runs even when the assert fails, so the uninstall key never outlives the test.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(uninstall);
            }
        }

        [Fact]
        public void FontListHoldsTheDefaultsSorted()
        {
            // The list includes Nunito and is ordered by the current culture's string comparison.
            var fonts = PowerPointAddIn4.ChartEditor.Utils.Utils.GetFontsFamilies();
            Assert.Contains("Nunito", fonts);
            Assert.Equal(fonts.OrderBy(x => x, StringComparer.CurrentCulture), fonts);
        }
    }
}
