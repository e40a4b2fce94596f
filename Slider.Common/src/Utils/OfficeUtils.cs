/*
 * Converts an Office theme colour scheme into a dictionary from short theme colour names to
 * '#RRGGBB' strings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Slider.Common.Utils
{
    public static class OfficeUtils
    {
        public static Dictionary<string, string> GetColorsFromColorScheme(ThemeColorScheme colorScheme)
        {
            // In the order of MsoThemeColorSchemeIndex: Dark1, Light1, Dark2, Light2, Accent1-6, Hyperlink, FollowedHyperlink.
            string[] colorNames = { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" };
            var result = new Dictionary<string, string>();
            // Enumerates indexes 1 through Count and looks up names at i - 1, so a scheme with
            // more than 12 colours would throw IndexOutOfRangeException.
            foreach (var i in Enumerable.Range(1, colorScheme.Count))
            {
                var colorValue = colorScheme.Colors((MsoThemeColorSchemeIndex)i).RGB;
                result.Add(colorNames[i - 1], GetHexFromRGB(colorValue));
            }

            return result;
        }

        public static string GetHexFromRGB(int value)
        {
            // Office gives colours as Win32 values with red in the low byte, and FromWin32 unpacks
            // that order. For example, 255 becomes pure red, and ToHtml returns '#FF0000'.
            return ColorTranslator.ToHtml(ColorTranslator.FromWin32(value));
        }
    }
}
