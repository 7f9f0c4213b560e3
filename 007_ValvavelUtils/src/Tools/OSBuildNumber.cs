#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enumerates the different build numbers of the Windows operating
    /// system supported.
    /// </summary>
    public enum OSBuildNumber
    {
        /// <summary>
        /// None is zero so an unset field reads as no known build.
        /// </summary>
        None = 0,
        Win2000SP4 = 2195,
        WinXPSP2 = 2600,
        Win2003SP1 = 3790
    }
}
