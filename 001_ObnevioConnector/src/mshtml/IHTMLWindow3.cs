/*
 * An embedded interop declaration that gives the window's position on screen as the read-only
 * integers screenLeft and screenTop, each getter repeating its property's DispId.
 */
namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F4AE-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLWindow3
{
    [DispId(1170)]
    int screenLeft
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1170)]
        get;
    }

    [DispId(1171)]
    int screenTop
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1171)]
        get;
    }
}
