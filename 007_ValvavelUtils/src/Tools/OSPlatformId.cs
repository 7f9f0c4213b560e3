#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enumerates the different kinds of platforms supported by Windows.
    /// </summary>
    public enum OSPlatformId
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member renumbers later ones.
        /// </summary>
        Win32s, 
        Win32Windows,
        Win32NT,
        WinCE
    }
}
