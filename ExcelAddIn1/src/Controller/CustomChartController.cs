/*
 * Links Excel chart shapes to chart editor controllers. It opens an interactive editor for the
 * selected chart or for a new one. It takes the editor's Upsert and Delete calls to create, update
 * or delete chart shapes on the active sheet. Refreshes and link checks go through a background
 * controller that ChartEditorControllerFabric keeps for each workbook Guid. _editorChart and
 * _activeEditors hold the open editor's state and are cleared when an editor or its workbook
 * closes. ChartUpdated is raised with the shape touched by each paste or link-status check.
 */
using Excel = Microsoft.Office.Interop.Excel;
using ExcelAddIn1.Utils;
using PowerPointAddIn4.ChartEditor;
using Slider.Common;
using SliderEventLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ExcelAddIn1.Model;
using ExcelAddIn1.Service;
using ExcelAddIn1.Service.Factory;
using PowerPointAddIn4.ChartEditor.Excel;
using PowerPointAddIn4.ChartEditor.Model;

namespace ExcelAddIn1.Controller
{
    public class CustomChartController : IShapesController
    {
        /// <summary>
        /// Raised after PasteChart changes a shape and after a link-status check stores a new
        /// status on a chart.
        /// </summary>
        public event Action<ChartShape> ChartUpdated;
        public ExcelAdapter ExcelAdapter = new ExcelAdapter();
        public ChartLinksService LinksService = new ChartLinksService();
        /// <summary>
        /// Pairs each editor with the workbook that was active when it opened, so OnWorkbookClosed
        /// closes only that workbook's editors; OnEditorClosed removes the entry.
        /// </summary>
        private readonly List<(ChartEditorControllerBase Editor, ExtendedWorkbook Workbook)> _activeEditors = new List<(ChartEditorControllerBase, ExtendedWorkbook)>();

        /// <summary>
        /// The chart bound to the interactive editor. It is null while an empty editor has not
        /// pasted yet, and it is reset whenever any editor closes.
        /// </summary>
        private ChartShape _editorChart;
        private ChartShape _selectedCustomChart;
        private DateTime _lastChartClickTime;
        private readonly ExtendedApplication _application;
        private const string WaterfallChartTag = "SLIDERAIWATERFALLCHART";
        private DateTime _lastChartDoubleClickTime;

        public CustomChartController(ExtendedApplication application)
        {
            _application = application;
            // Runs in the constructor, before any editor or background controller is requested
            // from the fabric.
            ChartEditorControllerFabric.SetUIThread();
            // Subscribed for the controller's lifetime so a closing workbook's editors and
            // background editor are released.
            application.WorkbookClosed += OnWorkbookClosed;
        }

        public void OpenEmptyChartEditor()
        {
            // A null shape takes the new-chart path of OpenEditor, which uses default shape info
            // and clears saved links.
            OpenEditor(null);
        }

        public void OpenEditorWithSelectedShape()
        {
            try
            {
                // Selection is dynamic. If reading ShapeRange or finding the chart throws, the
                // catch shows the second message. A null result means shapes are selected but
                // ExcelUtils found no chart among them.
                dynamic chart = ExcelUtils.GetChartFromShapeRange(_application.Application.Selection.ShapeRange);

                if (chart == null)
                {
                    MessageBox.Show("Сначала необходимо выбрать диаграмму Slider.");
                    return;
                }

                OpenEditor(chart);
            }
            catch
            {
                MessageBox.Show("Необходимо выбрать диаграмму Slider.");
            }
        }

        public void UpdateSelectedChart()
        {
            try
            {
                dynamic chart = ExcelUtils.GetChartFromShapeRange(_application.Application.Selection.ShapeRange);
                if (chart == null)
                {
                    MessageBox.Show("Сначала необходимо выбрать диаграмму Slider.");
                    return;
                }

                // Unlike OpenEditorWithSelectedShape, this refreshes the chart in place through
                // the background controller, with updateFromLink set to true.
                RequestChartUpdate(chart, true);
            }
            catch
            {
                MessageBox.Show("Необходимо выбрать диаграмму Slider.");
            }
        }

        public void CopyToPowerPoint(ChartShape shape)
        {
            if (shape == null || shape.IsDeleted())
                return;

            // The shape is copied to the clipboard before PowerPoint is opened.
            shape.Shape.Copy();
            Globals.ThisAddIn.OpenPowerPoint();
        }

        public void Upsert(ChartEditorControllerBase editor, OfficeChartData data)
        {
            // PasteChart chooses between updating the edited chart, updating a chart found by its
            // data, and creating a new one.
            PasteChart(editor, data);
        }

        public void Delete(ChartEditorControllerBase editor, MinimalChartData data)
        {
            try
            {
                var activeSheet = _application.Application.ActiveSheet;
                // The lookup uses data.ShapeName on the currently active sheet. If no shape is
                // found, nothing happens, and errors are logged rather than thrown.
                ChartShape shape = _application.ActiveWorkbook.ChartsService.FindByName(activeSheet, data.ShapeName);
                shape?.Delete();
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Не удалось удалить элемент", false, false, ex.Message, ex.StackTrace);
            }
        }

        public void RequestChartUpdate(Excel.Shape shape, bool updateFromLink)
        {
            // shape.Parent is the sheet. GetAndRegister wraps the raw Excel shape in a ChartShape
            // before the overload below runs.
            ChartShape chart = _application.ActiveWorkbook.ChartsService.GetAndRegister(shape.Parent, shape);
            RequestChartUpdate(chart, updateFromLink);
        }

        //Запрашивает обновление диаграммы через фоновый редактор
        public void RequestChartUpdate(ChartShape chart, bool updateFromLink)
        {
            // Shape info and serialized data are read from the chart and passed to the background
            // controller for the chart's workbook Guid. That controller is disposed by Guid in
            // OnWorkbookClosed.
            var shapeInfo = CustomChartUtils.GetShapeInfo(chart.Shape, true);
            var data = chart.GetData();
            var controller = ChartEditorControllerFabric.GetBackgroundController(chart.Workbook.Guid, this, ExcelAdapter);
            controller.UpdateChart(shapeInfo, data, updateFromLink);
        }

        public void CheckLinkChange(ChartShape chart)
        {
            var controller = ChartEditorControllerFabric.GetBackgroundController(chart.Workbook.Guid, this, ExcelAdapter);
            controller.CheckLinkChange(chart.GetData(), status =>
            {
                // The status is stored on the chart before ChartUpdated fires, so handlers read
                // the new sync state.
                chart.SetLinkSyncStatus(status);
                ChartUpdated?.Invoke(chart);
            });
        }

        private void OpenEditor(Excel.Shape shape)
        {
            try
            {
                // The unsaved-changes warning appears only when a new chart is created while
                // pastePP_chckBox is checked. Answering No returns before any editor is built.
                if (shape == null && Globals.Ribbons.Ribbon1.pastePP_chckBox.Checked == true)
                {
                    var workbook = _application.Application.ActiveWorkbook;
                    if (workbook.HasUnsavedChanges())
                    {
                        var result = MessageBox.Show("Документ имеет несохраненные изменения. При обновлении диаграмм в PowerPoint будут браться даннные из сохраненной версии файла.\nПродолжить?", "", MessageBoxButtons.YesNo);
                        if (result == DialogResult.No) return;
                    }
                }

                ChartEditorControllerExcel newEditor;
                // Stays empty for a new chart, so the editor starts without data.
                string serializedData = "";
                PowerPointShapeInfo shapeInfo;
                if (shape != null)
                {
                    _editorChart = _application.ActiveWorkbook.ChartsService.GetAndRegister(shape.Parent, shape);
                    shapeInfo = CustomChartUtils.GetShapeInfo(_editorChart.Shape, true);
                    serializedData = _editorChart.GetData();

                    //Сохранить актуальный список связей
                    LinksService?.SaveChartLinks(_editorChart.Links);
                }
                else
                {
                    // Clearing links here keeps links from a previously edited chart out of a new
                    // chart.
                    shapeInfo = CustomChartUtils.GetDefaultShapeInfo(_application.ActiveWorkbook.Workbook);
                    LinksService?.ClearLinks();
                }
                newEditor = ChartEditorControllerFabric.GetControllerExcel(this, shapeInfo, serializedData, ExcelAdapter);
                // Subscribed before Open so every close removes the list entry and resets
                // _editorChart.
                newEditor.Closed += OnEditorClosed;

                if (shape != null)
                {
                    //При редактировании добавляем информацию о всех диаграммах на листе
                    var activeSheet = _application.Application.ActiveSheet;
                    // Each chart on the sheet is passed as a snapshot of its name, serialized data
                    // and size; ToArray builds it before the editor opens.
                    IEnumerable<ChartShape> charts = _application.ActiveWorkbook.ChartsService.EnumerateSheetShapes(activeSheet, true);

                    newEditor.SetDependenciesInfo(charts.Select(x =>
                    {
                        var data = new OfficeChartData();
                        data.ShapeName = x.Shape.Name;
                        data.Data = x.GetData();
                        data.Height = x.Shape.Height;
                        data.Width = x.Shape.Width;
                        return data;
                    }).ToArray());
                }

                // Added before Open, so the list already holds the editor while Open runs.
                _activeEditors.Add((newEditor, _application.ActiveWorkbook));
                newEditor.Open();

                Logger.LogEvent("Открыт редактор диаграмм", true, true, "", "");
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Ошибка при открытии редактора диаграмм", false, false, ex.Message, ex.StackTrace);
            }
        }

        //Обработка закрытия редактора
        private void OnEditorClosed(ChartEditorControllerBase editor)
        {
            // Matched by reference, so only this editor's entry is removed.
            _activeEditors.RemoveAll(x => x.Editor == editor);
            _editorChart = null;
        }

        private void OnWorkbookClosed(ExtendedWorkbook workbook)
        {
            try
            {
                // Closes this workbook's editors from the end of the list, so indices stay valid if
                // a close removes its editor through OnEditorClosed during the loop.
                for (var i = _activeEditors.Count - 1; i >= 0; i--)
                {
                    if (_activeEditors[i].Workbook == workbook) _activeEditors[i].Editor.Close();
                }

                // The saved links are those of the edited chart; another workbook's stay.
                if (_editorChart == null || _editorChart.Workbook == workbook) LinksService?.ClearLinks();
                // Runs after this workbook's editors are closed.
                ChartEditorControllerFabric.DisposeBackgroundEditor(workbook.Guid);
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Ошибка ChartController.OnWorkbookClosed (Excel)", false, false, ex.Message, ex.StackTrace);
            }
        }

        private void PasteChart(ChartEditorControllerBase editor, OfficeChartData data)
        {
            try
            {
                ChartShape workbookShapeChanged = null;

                // An editor with UserInputAllowed is interactive. Any other editor only updates or
                // creates charts through UpdateChartByData.
                if (editor.UserInputAllowed)
                {
                    var editorChartUpdated = false;
                    //Если редактор работает в интерактивном виде
                    if (_editorChart != null)
                    {
                        // A matching name means the main edited chart, which gets new data and
                        // size. Other names are dependent charts looked up by their data.
                        if (data.ShapeName == _editorChart.Shape.Name)
                        {
                            //Обновляем основную диаграмму редактирования
                            _editorChart.Update(data);
                            _editorChart.Shape.Width = data.Width;
                            _editorChart.Shape.Height = data.Height;
                            editorChartUpdated = true;
                        }
                        else
                        {
                            workbookShapeChanged = UpdateChartByData(editor, data);
                        }
                    }
                    else
                    {
                        var workbook = _application.ActiveWorkbook;

                        // The first paste from an empty editor creates the chart and binds it, so
                        // later pastes hit the name match above. For example, two pastes create
                        // shape X and then update X.
                        _editorChart = AddNewChart(workbook, data);
                        editorChartUpdated = true;
                    }

                    if (editorChartUpdated)
                    {
                        workbookShapeChanged = _editorChart;
                        // Links change only with the main chart, so dependent-chart updates skip
                        // this step.
                        LinksService?.HandleLinksChange(_editorChart.Links);
                    }
                }
                else
                {
                    workbookShapeChanged = UpdateChartByData(editor, data);
                }

                ChartUpdated?.Invoke(workbookShapeChanged);
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Ошибка при вставке диаграммы", false, false, ex.Message, ex.StackTrace);
            }
        }

        private ChartShape UpdateChartByData(ChartEditorControllerBase editor, OfficeChartData data)
        {
            var workbook = _application.ActiveWorkbook;
            // An existing chart matching the data is updated in place. Otherwise a new chart is
            // added to the active sheet.
            var dataChart = workbook.ChartsService.FindByChartData(data);
            if (dataChart != null)
            {
                dataChart.Update(data);
                return dataChart;
            }

            return AddNewChart(workbook, data);
        }

        //Создание новой диаграммы и отрисовка на активном листе
        private ChartShape AddNewChart(ExtendedWorkbook workbook, OfficeChartData data)
        {
            var activeSheet = workbook.Workbook.ActiveSheet;
            ChartShape chart;
            try
            {
                // A dependent chart with an Align value is placed against the bounds of the edited
                // chart's shape, which are read from _editorChart.
                if (!data.IsMainChart && !string.IsNullOrWhiteSpace(data.Align))
                {
                    var parentShape = _editorChart.Shape;
                    data.ParentRect = new System.Drawing.RectangleF(parentShape.Left, parentShape.Top, parentShape.Width, parentShape.Height);
                }

                chart = workbook.ChartsService.Create(activeSheet, data);
            }
            catch (Exception ex)
            {
                // Fallback when ChartsService.Create throws: the factory builds the chart and the
                // first failure is logged. An exception from the factory reaches PasteChart's
                // catch.
                chart = ChartShapeFactory.Create(workbook, activeSheet, data);
                Logger.LogEvent("Не удалось создать диаграмму на листе", false, false, ex.Message, ex.StackTrace);
            }

            try
            {
                // Copy failures are logged on their own, so the created chart is still returned.
                if (Globals.Ribbons.Ribbon1.pastePP_chckBox.Checked)
                {
                    CopyToPowerPoint(chart);
                }
            }
            catch (Exception e)
            {
                Logger.LogEvent("Ошибка при копировании диаграммы из Excel в PowerPoint", false, false, e.Message, e.StackTrace);
            }

            return chart;
        }
    }
}
