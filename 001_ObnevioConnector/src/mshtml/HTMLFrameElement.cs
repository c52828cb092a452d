namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// A frame or iframe element; its window gives the embedded document.
/// </summary>
[ComImport]
[Guid("3050F513-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface HTMLFrameElement
{
    IHTMLWindow2 contentWindow
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }
}
