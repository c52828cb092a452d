/*
 * An embedded interop declaration of the rectangle that IHTMLElement2.getBoundingClientRect
 * returns. Left, top, right and bottom are settable integers, and each setter shares its getter's
 * DispId.
 */
namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F4A3-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLRect
{
    /// <summary>
    /// The edges are coordinates, not sizes: width is right minus left and height is bottom minus
    /// top, so left 10 and right 110 give a width of 100.
    /// </summary>
    [DispId(1001)]
    int left
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1001)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1001)]
        [param: In]
        set;
    }

    [DispId(1002)]
    int top
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1002)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1002)]
        [param: In]
        set;
    }

    [DispId(1003)]
    int right
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1003)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1003)]
        [param: In]
        set;
    }

    [DispId(1004)]
    int bottom
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1004)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1004)]
        [param: In]
        set;
    }
}
