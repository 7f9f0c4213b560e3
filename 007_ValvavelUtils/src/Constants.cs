/*
 * Holds one shared folder name; a const is inlined into callers at compile time.
 */
namespace Valvavel.Utils
{
    public static class Constants
    {
        public const string CONFIG_FOLDER = "config";
    }
}
