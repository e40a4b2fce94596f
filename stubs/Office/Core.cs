// Stand-in for Microsoft.Office.Core (Office's shared object model), in memory: the COM add-ins list
// and the theme colour scheme. Only the members this project calls.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoThemeColorSchemeIndex
    {
        msoThemeDark1 = 1, msoThemeLight1, msoThemeDark2, msoThemeLight2, msoThemeAccent1, msoThemeAccent2,
        msoThemeAccent3, msoThemeAccent4, msoThemeAccent5, msoThemeAccent6, msoThemeHyperlink, msoThemeFollowedHyperlink
    }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public class ThemeColor
    {
        public int RGB { get; set; }
    }

    public class ThemeColorScheme
    {
        private readonly List<ThemeColor> _colors = new List<ThemeColor>();

        /// <param name="rgb">Win32 colour values (0x00BBGGRR), in the order of MsoThemeColorSchemeIndex.</param>
        public ThemeColorScheme(params int[] rgb)
        {
            foreach (var value in rgb) _colors.Add(new ThemeColor { RGB = value });
        }

        public int Count => _colors.Count;

        public ThemeColor Colors(MsoThemeColorSchemeIndex index) => _colors[(int)index - 1];
    }

    public class COMAddIn
    {
        public string ProgId { get; set; }
        public object Object { get; set; }
    }

    public class COMAddIns : List<COMAddIn>
    {
    }
}
