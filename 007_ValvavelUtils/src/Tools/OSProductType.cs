#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Specifies the Windows product type using the numerical values defined
    /// in the VER_NT_WORKSTATION, VER_NT_DOMAIN_CONTROLLER and VER_NT_SERVER.
    /// </summary> 
    public enum OSProductType
    {
        /// <summary>
        /// Invalid is zero, the default for an unset value, so Workstation is 1.
        /// </summary>
        Invalid,
        Workstation,
        DomainController,
        Server
    }
}
