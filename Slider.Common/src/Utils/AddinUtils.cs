/*
 * Finds the automation object of a Slider COM add-in loaded in an Office host. It matches ProgIds
 * that start with 'Slider' and end with the AddinType name, such as 'PowerPoint' or 'Excel'.
 */
using Microsoft.Office.Core;

namespace Slider.Common.Utils
{
    public static class AddinUtils
    {
        private const string AddinNamePrefix = "Slider";

        public static dynamic GetAddinAutomationService(COMAddIns addins, AddinType type)
        {
            var typeName = type.ToString();
            dynamic addinInterface = null;
            foreach (COMAddIn addin in addins)
                try
                {
                    var progId = addin.ProgId;
                    if (progId.StartsWith(AddinNamePrefix) && progId.EndsWith(typeName))
                        addinInterface = addin.Object;
                    // Each inspected wrapper is released after it is read, the match included. An
                    // add-in that throws is skipped, and the method returns null if none matches.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(addin);
                    if (addinInterface != null) break;
                }
                catch
                {
                }

            return addinInterface;
        }

        public enum AddinType
        {
            PowerPoint = 0,
            Excel = 1
        }
    }
}
