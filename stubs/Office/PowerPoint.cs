// Stand-in for Microsoft.Office.Interop.PowerPoint: an application whose COM add-ins list holds the
// PowerPoint add-in's automation object, which records what it is told. Made visible, it shows a small
// window with the stand-in clipboard and those records, and adds each new record to it.
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        private Form _window;

        public Application()
        {
            COMAddIns.Add(new COMAddIn { ProgId = "Slider.PowerPoint", Object = AddIn });
        }

        public COMAddIns COMAddIns { get; } = new COMAddIns();

        /// <summary>The PowerPoint add-in's automation object.</summary>
        public PowerPointAddInAutomation AddIn { get; } = new PowerPointAddInAutomation();

        public MsoTriState Visible
        {
            get => _window != null && _window.Visible ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            set
            {
                if (value != MsoTriState.msoTrue) return;
                // A window the user closed is disposed; the next call makes a new one.
                if (_window == null || _window.IsDisposed) _window = new Form { Text = "PowerPoint (stand-in)", Width = 500, Height = 300 };
                var list = new ListBox { Dock = DockStyle.Fill };
                list.Items.Add("Clipboard: " + (Excel.Clipboard.Content is Excel.Shape shape ? shape.AlternativeText : "empty"));
                list.Items.AddRange(AddIn.Calls.ToArray());
                AddIn.Window = list;
                _window.Controls.Clear();
                _window.Controls.Add(list);
                _window.Show();
            }
        }

        public void Activate() => _window?.Activate();
    }

    /// <summary>Records each call as the PowerPoint add-in would receive it.</summary>
    public class PowerPointAddInAutomation
    {
        internal ListBox Window;

        public List<string> Calls { get; } = new List<string>();

        public void NotifyExcelLinkUpdated(string id, string file, string sheet, string range) => Record($"updated {id} {file} {sheet}!{range}");

        public void NotifyExcelLinkDeleted(string id, string file) => Record($"deleted {id} {file}");

        private void Record(string call)
        {
            Calls.Add(call);
            Window?.Items.Add(call);
        }
    }
}
