namespace ExcelAddIn1 {
    
    
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase {
        
        internal Microsoft.Office.Interop.Excel.Application Application;
        
        public ThisAddIn(Microsoft.Office.Interop.Excel.Application application) {
            this.Application = application;
            Globals.ThisAddIn = this;
        }
        
        protected override Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbonObjects() {
            Globals.Ribbons.Ribbon1 = new Ribbon1();
            return new Microsoft.Office.Tools.Ribbon.RibbonBase[] { Globals.Ribbons.Ribbon1 };
        }
    }
    
    internal sealed partial class Globals {
        
        private Globals() {
        }
        
        private static ThisRibbonCollection _ThisRibbonCollection = new ThisRibbonCollection();
        
        internal static ThisAddIn ThisAddIn { get; set; }
        
        internal static ThisRibbonCollection Ribbons {
            get {
                return _ThisRibbonCollection;
            }
        }
    }
    
    internal sealed partial class ThisRibbonCollection {
        
        internal Ribbon1 Ribbon1 { get; set; }
    }
}
