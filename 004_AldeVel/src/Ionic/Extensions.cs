/*
 * String extensions that strip padding spaces and NULs, trailing slashes, or a leading drive or
 * double-slash prefix from forward-slash paths.
 */
using System;

namespace Ionic
{
    internal static class Extensions
    {
        public static string TrimNull(this string t) {
            return t.Trim(new char[] { ' ', '\0' });
        }

        public static string TrimSlash(this string t) {
            return t.TrimEnd(new char[] { '/' });
        }

        public static string TrimVolume(this string t) {
            // "C:/a" becomes "a", but exactly "C:/" is kept because the length must exceed 3.
            if (t.Length > 3 && t[1] == ':' && t[2] == '/')
                return t.Substring(3);
            if (t.Length > 2 && t[0] == '/' && t[1] == '/')
                return t.Substring(2);
            return t;
        }
    }
}
