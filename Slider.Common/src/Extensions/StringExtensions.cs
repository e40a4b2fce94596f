/*
 * Converts a string to and from Base64 through its UTF-8 bytes, so FromBase64 undoes ToBase64.
 */
using System;
using System.Text;

namespace Slider.Common.Extensions
{
    public static class StringExtensions
    {
        public static string ToBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string FromBase64(this string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
