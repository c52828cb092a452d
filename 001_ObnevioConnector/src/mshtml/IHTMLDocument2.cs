/*
 * An embedded interop view of an HTML document that extends IHTMLDocument. It gives the document's
 * body, the window that owns it, and hit testing by point.
 */
namespace mshtml;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
[TypeIdentifier]
public interface IHTMLDocument2 : IHTMLDocument
{
    [DispId(1004)]
    IHTMLElement body
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1004)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    /// <summary>
    /// Hit-tests at x, y in the document's client coordinates and marshals the element found back
    /// as a COM interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1068)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IHTMLElement elementFromPoint([In] int x, [In] int y);

    /// <summary>
    /// Leads back to the owning IHTMLWindow2, through which the window's document, screen and
    /// script execution are reached.
    /// </summary>
    [DispId(1034)]
    IHTMLWindow2 parentWindow
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1034)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }
}
