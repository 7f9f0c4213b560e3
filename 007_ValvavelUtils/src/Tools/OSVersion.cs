#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Specifies the operating system version.
    /// </summary>
    
    public enum OSVersion
    {
        /// <summary>
        /// Members are numbered by position, so order does not mean release order.
        /// </summary>
        Win32s, Win95, Win98, WinME, WinNT351, WinNT4,
        Win2000, WinXP, Win2003, WinXPx64, WinCE, Vista,
        Win2008, Win2008R2, Win7, Win8, Win2012
    }
}
