/*
 * Turns a local file path into a file:// URL with its characters escaped.
 */
using System;

namespace Valvavel.Utils.Tools
{
    public static class Parsing
    {
        public static string FilePathToFileUrl(string filePath)
        {
            return new Uri(filePath).AbsoluteUri;
        }
    }
}
