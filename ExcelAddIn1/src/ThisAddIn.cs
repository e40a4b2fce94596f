/*
 * Builds the add-in's objects at startup: the application wrapper, the chart controller over it,
 * and a file watcher that every ChartUpdated event feeds. Changes the watcher reports go back to
 * the controller as link checks. PowerPoint starts only on request and is then reused.
 */
using System;
using System.Linq;
using ExcelAddIn1.Controller;
using ExcelAddIn1.Model;
using Microsoft.Office.Core;
using PowerPointAddIn4.ChartEditor.Utils;
using Slider.Common.Services;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ExcelAddIn1
{
    public partial class ThisAddIn
    {
        private MassFileWatcher<ChartShape> _linkWatcher;

        public ExtendedApplication ExtendedApplication { get; private set; }
        public CustomChartController ChartController { get; private set; }
        /// <summary>
        /// Null until OpenPowerPoint runs; ChartLinksService sends nothing while it is null.
        /// </summary>
        public PowerPoint.Application PowerPointApplication { get; private set; }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            ExtendedApplication = new ExtendedApplication(Application);
            ChartController = new CustomChartController(ExtendedApplication);

            // A chart's linked files are watched once it is reported; a change of one of them starts
            // a link check of its charts.
            _linkWatcher = new MassFileWatcher<ChartShape>();
            _linkWatcher.Changed += charts =>
            {
                foreach (var chart in charts) ChartController.CheckLinkChange(chart);
            };
            // Subscribed after the watcher exists, because TrackChartLinks uses it.
            ChartController.ChartUpdated += TrackChartLinks;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            _linkWatcher.Dispose();
        }

        public void OpenPowerPoint()
        {
            // Starts PowerPoint on the first call only; later calls bring the same instance to the
            // front.
            PowerPointApplication ??= new PowerPoint.Application();
            PowerPointApplication.Visible = MsoTriState.msoTrue;
            PowerPointApplication.Activate();
        }

        private void TrackChartLinks(ChartShape chart)
        {
            // Only valid file links are watched, and each is tracked against the chart that owns
            // it.
            foreach (var link in chart.Links.Where(x => ChartUtils.IsValidFileLink(x.Link)))
                _linkWatcher.Track(chart, link.Link.Path);
        }

        #region VSTO generated code

        protected override void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        #endregion
    }
}
