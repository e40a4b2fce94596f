/*
 * Interactive editors are built fresh on each call and handed to the caller. Background editors
 * are cached by workbook id and reused until DisposeBackgroundEditor closes them. Their cache and
 * creation go through OnUIThread, which relies on SetUIThread having run first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PowerPointAddIn4.ChartEditor.Controllers;
using PowerPointAddIn4.ChartEditor.Excel;
using PowerPointAddIn4.ChartEditor.Utils;
using Slider.Common;

namespace PowerPointAddIn4.ChartEditor
{
    /// <summary>
    /// Creates the editors: interactive ones on request, and one hidden background editor per
    /// workbook, created and disposed on the UI thread kept by SetUIThread.
    /// </summary>
    public static class ChartEditorControllerFabric
    {
        private static readonly Dictionary<Guid, BackgroundChartEditorController> BackgroundControllers = new Dictionary<Guid, BackgroundChartEditorController>();
        private static SynchronizationContext _uiContext;
        private static Thread _uiThread;

        /// <summary>Keeps the calling thread as the UI thread; call it on that thread.</summary>
        public static void SetUIThread()
        {
            _uiThread = Thread.CurrentThread;
            // A new WindowsFormsSynchronizationContext is bound to the thread that creates it.
            _uiContext = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext();
        }

        public static ChartEditorControllerExcel GetControllerExcel(IShapesController shapesController, PowerPointShapeInfo shapeInfo, string chartData, IExcelAdapter excelAdapter)
        {
            // Initialize and the user info come before SetChart, which sends the chart to the
            // page.
            var controller = new ChartEditorControllerExcel(CreateConfig(false), new ChartEditorForm(false), shapesController, excelAdapter);
            Initialize(controller);
            controller.SetChart(shapeInfo, chartData);
            return controller;
        }

        public static BackgroundChartEditorController GetBackgroundController(Guid workbookId, IShapesController shapesController, IExcelAdapter excelAdapter)
        {
            BackgroundChartEditorController controller = null;
            // Send blocks until the action has run, so controller is set by the time it is
            // returned.
            OnUIThread(() =>
            {
                // An existing editor is reused as is, and the shapes controller and adapter of
                // this call are ignored.
                if (BackgroundControllers.TryGetValue(workbookId, out controller)) return;
                controller = new BackgroundChartEditorController(CreateConfig(true), new ChartEditorForm(true), shapesController, excelAdapter);
                Initialize(controller);
                controller.Open();
                BackgroundControllers[workbookId] = controller;
            });
            return controller;
        }

        public static void DisposeBackgroundEditor(Guid workbookId)
        {
            OnUIThread(() =>
            {
                if (!BackgroundControllers.TryGetValue(workbookId, out var controller)) return;
                // An unknown id does nothing. Removing the entry before Close lets a later request
                // build a new editor.
                BackgroundControllers.Remove(workbookId);
                controller.Close();
            });
        }

        private static void OnUIThread(Action action)
        {
            // Runs inline when SetUIThread was never called or when the caller is already on the
            // UI thread.
            if (_uiContext == null || Thread.CurrentThread == _uiThread) action();
            else _uiContext.Send(_ => action(), null);
        }

        private static EditorConfig CreateConfig(bool isBackground)
        {
            var settings = AppSettings.Settings.Instance;
            // Settings are copied when the editor is created, so later changes reach only new
            // editors.
            return new EditorConfig { IsBackground = isBackground, AuthType = settings.AuthType, CredentialsType = settings.CredentialsType };
        }

        private static void Initialize(ChartEditorControllerBase controller)
        {
            controller.Initialize();
            controller.SetUserInfo(FileUtils.GetRawUserInfo());
        }
    }
}
