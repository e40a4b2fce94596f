/*
 * Diffs the link set passed to HandleLinksChange against the saved baseline, matching links by
 * Guid and counting only valid file links. SaveChartLinks sets that baseline when editing starts,
 * and ClearLinks empties it.
 */
using System;
using System.Linq;
using PowerPointAddIn4.ChartEditor.Utils;
using Slider.Common.Utils;

namespace ExcelAddIn1.Service
{
    /// <summary>
    /// Keeps the data links of the chart being edited and tells the PowerPoint add-in which of them
    /// the editor changed, added or removed.
    /// </summary>
    public class ChartLinksService
    {
        private DataLinkWithId[] _links = Array.Empty<DataLinkWithId>();

        public void SaveChartLinks(DataLinkWithId[] links)
        {
            _links = links;
        }

        public void HandleLinksChange(DataLinkWithId[] links)
        {
            var powerPoint = Globals.ThisAddIn.PowerPointApplication;
            // With no PowerPoint instance or no automation service, nothing is sent.
            var service = powerPoint == null ? null : AddinUtils.GetAddinAutomationService(powerPoint.COMAddIns, AddinUtils.AddinType.PowerPoint);
            if (service != null)
            {
                foreach (var link in links.Where(x => ChartUtils.IsValidFileLink(x.Link)))
                {
                    var saved = _links.FirstOrDefault(x => x.Guid == link.Guid);
                    // Example: saved {A: f1} and new {A: f2, B: f3} report A and B as updated.
                    // Saved {A: f1} and new {} report A as deleted, and so does A turning into a
                    // link that is not a file link.
                    if (saved == null || !link.Link.IsEquals(saved.Link))
                        service.NotifyExcelLinkUpdated(link.Guid, link.Link.Path, link.Link.Sheet, link.Link.Range);
                }
                foreach (var saved in _links.Where(x => ChartUtils.IsValidFileLink(x.Link)))
                {
                    if (!links.Any(x => x.Guid == saved.Guid && ChartUtils.IsValidFileLink(x.Link)))
                        service.NotifyExcelLinkDeleted(saved.Guid, saved.Link.Path);
                }
            }
            // The baseline moves on even when nothing was sent.
            _links = links;
        }

        public void ClearLinks()
        {
            _links = Array.Empty<DataLinkWithId>();
        }
    }
}
