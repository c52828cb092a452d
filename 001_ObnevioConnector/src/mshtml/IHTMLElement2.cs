/*
 * An embedded interop declaration that gives only an element's bounding rectangle, returned as an
 * IHTMLRect whose edges are read as integers.
 */
namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLElement2
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(-2147417067)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IHTMLRect getBoundingClientRect();
}
