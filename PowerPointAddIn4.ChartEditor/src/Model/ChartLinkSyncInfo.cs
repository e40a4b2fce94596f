/*
 * Tracks whether a chart's linked data matches its source, updated from status strings.
 */
using System;

namespace PowerPointAddIn4.ChartEditor.Model
{
    public enum ChartLinkSyncStatus
    {
        Unknown,
        Synced,
        OutOfSync,
        Error
    }

    public class ChartLinkSyncInfo
    {
        public ChartLinkSyncStatus Status { get; private set; }
        public DateTime LastUpdate { get; private set; }
        
        /// <summary>
        /// Null, empty and "unknown" leave both properties unchanged and return false. "error" maps
        /// to Error and "no_changes" to Synced, and any other string, for example "changed", counts
        /// as OutOfSync.
        /// </summary>
        public bool Update(string status)
        {
            if (string.IsNullOrEmpty(status) || status == "unknown") return false;
            if (status == "error")
            {
                Status = ChartLinkSyncStatus.Error;
            }
            else if (status == "no_changes")
            {
                Status = ChartLinkSyncStatus.Synced;
            }
            else
            {
                Status = ChartLinkSyncStatus.OutOfSync;
            }
            // Local time of the last accepted status; it stays DateTime.MinValue until the first
            // one.
            LastUpdate = DateTime.Now;
            return true;
        }
    }
}
