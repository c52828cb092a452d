/*
 * An embedded COM interop declaration that exposes only a DOM node's read-only nodeType, matched
 * to the full type by GUID.
 */
namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLDOMNode
{
    [DispId(-2147417066)]
    int nodeType
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417066)]
        get;
    }
}
