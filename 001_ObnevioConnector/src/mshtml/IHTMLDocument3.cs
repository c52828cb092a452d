/*
 * An embedded interop view of the document interface used to look up an element by its id, with
 * the id string marshaled as a BSTR.
 */
namespace mshtml;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLDocument3
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1088)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IHTMLElement getElementById([In][MarshalAs(UnmanagedType.BStr)] string v);
}
