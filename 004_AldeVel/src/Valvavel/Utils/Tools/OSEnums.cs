/*
 * Defines enums that describe an operating system: architecture, build number, platform, product
 * type, suite flags and version, plus Office components. Only OSBuildNumber and OSSuites give
 * explicit values. The rest number their members from 0 by position, so inserting or reordering
 * members changes their values.
 */
using System;

namespace Valvavel.Utils.Tools
{
    public enum OSArchitecture
    {
        x86,
        x64        
    }

    public enum OSBuildNumber
    {
        None = 0,       
        Win2000SP4 = 2195,
        WinXPSP2 = 2600,
        Win2003SP1 = 3790
    }


    public enum OSPlatformId
    {
        Win32s,
        Win32Windows,
        Win32NT,
        WinCE
    }

    public enum OSProductType
    {
        Invalid,
        Workstation,
        DomainController,
        Server
    }

    /// <summary>
    /// With Flags, suites combine by bitwise OR, so Enterprise | Terminal is 0x12, and HasFlag
    /// tests each bit.
    /// </summary>
    [Flags]
    public enum OSSuites
    {
        None = 0,
        SmallBusiness = 0x00000001,
        Enterprise = 0x00000002,
        BackOffice = 0x00000004,
        Communications = 0x00000008,
        Terminal = 0x00000010,
        SmallBusinessRestricted = 0x00000020,
        EmbeddedNT = 0x00000040,
        Datacenter = 0x00000080,
        SingleUserTS = 0x00000100,
        Personal = 0x00000200,
        Blade = 0x00000400,
        EmbeddedRestricted = 0x00000800,
    }

    public enum OSVersion
    {       
        Win32s,
        
        Win95,
        Win98,
        WinME,

        WinNT351, 
        WinNT4,
        
        Win2000,
        WinXP,
        Win2003,
        WinXPx64,
        
        WinCE,
        
        Vista,
        Win2008,
        Win2008R2,
        
        Win7,
        
        Win8,
        Win2012
       
    }

    public enum OfficeComponent 
    {
        Word,
        Excel,
        PowerPoint,
        Outlook
    }
}
