/*
 * Builds a sorted list of font family names: the installed families, plus any bundled default that
 * is not among them.
 */
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;

namespace PowerPointAddIn4.ChartEditor.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Предустановленные шрифты
        /// </summary>
        private static string[] DefaultFonts = {
            "Nunito",
        };
        
        public static List<string> GetFontsFamilies()
        {
            using var installedFontCollection = new InstalledFontCollection();
            var result = new List<string>(installedFontCollection.Families.Select(x => x.Name));
            // Contains is case-sensitive, so a default that differs from an installed name only in
            // case is added as a second entry; Sort then orders the list with the current culture.
            foreach (var font in DefaultFonts)
            {
                if (!result.Contains(font))
                    result.Add(font);
            }
            result.Sort();
            return result;
        }
    }
}
