#region Using directives

using System;

#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Specifies the Windows OS suites using the numerical values defined
    /// in the VER_SUITE_SMALLBUSINESS, VER_SUITE_ENTERPRISE, VER_SUITE_BACKOFFICE,
    /// VER_SUITE_COMMUNICATIONS, VER_SUITE_TERMINAL, VER_SUITE_SMALLBUSINESS_RESTRICTED,
    /// VER_SUITE_EMBEDDEDNT, VER_SUITE_DATACENTER, VER_SUITE_SINGLEUSERTS, VER_SUITE_PERSONAL,
    /// VER_SUITE_BLADE and VER_SUITE_EMBEDDED_RESTRICTED constants.
    /// </summary> 
    [FlagsAttribute]
    public enum OSSuites
    {
        /// <summary>
        /// Each member is a distinct bit, so suites combine with bitwise OR; Enterprise plus
        /// Terminal gives 0x0012. None must stay zero so a test against it means no suite set. Keep
        /// new values as unused powers of two.
        /// </summary>
        None = 0x0000,
        SmallBusiness = 0x0001,
        Enterprise = 0x0002,
        BackOffice = 0x0004,
        Communications = 0x0008,
        Terminal = 0x0010,
        SmallBusinessRestricted = 0x0020,
        EmbeddedNT = 0x0040,
        Datacenter = 0x0080,
        SingleUserTS = 0x0100,
        Personal = 0x0200,
        Blade = 0x0400,
        EmbeddedRestricted = 0x0800
    }
}
