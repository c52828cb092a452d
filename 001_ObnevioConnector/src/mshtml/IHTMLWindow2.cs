/*
 * An embedded interop declaration of a browser window that is also a frames collection. From it
 * callers reach the window's document, its screen and script execution.
 */
namespace mshtml;

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[DefaultMember("item")]
[Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
[TypeIdentifier]
public interface IHTMLWindow2 : IHTMLFramesCollection2
{
    /// <summary>
    /// Repeats the base item with DispId 0, the member that the DefaultMember attribute names, so
    /// the window can be indexed directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(0)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object item([MarshalAs(UnmanagedType.Struct)][In] ref object pvarIndex);

    [DispId(1151)]
    IHTMLDocument2 document
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1151)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    [DispId(1156)]
    IHTMLScreen screen
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1156)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    /// <summary>
    /// Runs code in the window's script engine. The language is "JScript" when omitted, and the
    /// result comes back as a VARIANT.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1165)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object execScript([In][MarshalAs(UnmanagedType.BStr)] string code, [In][MarshalAs(UnmanagedType.BStr)] string language = "JScript");
}
