/*
 * Late-bound COM declarations for the Windows Installer automation objects, marked for type
 * equivalence. The RelatedProducts indexer on Installer takes an upgrade code and returns a
 * StringList of product codes. foreach can walk that list because GetEnumerator, at the standard
 * enumerator dispatch id -4, is marshalled from IEnumVARIANT to an IEnumerator.
 */
using C = System.Runtime.InteropServices.ComInterfaceType;
using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;

namespace WindowsInstaller
{

    //Interface  IWindowsInstaller
    [ComImport]
    [Guid("000C1090-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [InterfaceType(C.InterfaceIsIDispatch)]
    public interface Installer
    {
        [IndexerName("RelatedProducts")]
        StringList this[[In, MarshalAs(UnmanagedType.BStr)] string UpgradeCode] { [MethodImpl(MethodImplOptions.PreserveSig), DispId(40)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}

namespace WindowsInstaller
{

    [ComImport]
    [Guid("000C1095-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [InterfaceType(C.InterfaceIsIDispatch)]
    public interface StringList : IEnumerable
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
