/*
 * An embedded interop declaration that exposes only the screen's horizontal DPI as a read-only
 * integer.
 */
namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F84A-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLScreen2
{
    [DispId(1011)]
    int deviceXDPI
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1011)]
        get;
    }
}
