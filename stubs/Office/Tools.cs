// Stand-in for the VSTO runtime types (Microsoft.Office.Tools): the add-in base that the host starts,
// and the ribbon designer's controls. Only the members this project and its host stand-in call.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public Ribbon.RibbonBase[] Ribbons { get; private set; }

        protected abstract void InternalStartup();

        protected virtual Ribbon.RibbonBase[] CreateRibbonObjects() => new Ribbon.RibbonBase[0];

        /// <summary>What the host does to load the add-in: its startup wiring, ribbons, then Startup.</summary>
        public void Start()
        {
            InternalStartup();
            Ribbons = CreateRibbonObjects();
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public void Stop() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; internal set; }
    }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public abstract class RibbonBase
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public abstract class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>What a click on the control in the host's ribbon does.</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonTab : RibbonControl
    {
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
    }

    public class RibbonCheckBox : RibbonControl
    {
        public bool Checked { get; set; }
    }
}
