#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enumerates the different processor architectures
    /// supported by the operating systems.
    /// </summary>
    public enum OSArchitecture
    {
        /// <summary>
        /// Declaration order sets the values, x86 is 0 and x64 is 1.
        /// </summary>
        x86,    // Intel 32-bit processor architecture
        x64     // Intel 64-bit processor architecture
    }
}
