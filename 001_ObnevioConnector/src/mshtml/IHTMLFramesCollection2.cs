/*
 * An embedded interop declaration of a frames collection whose default member, item, takes a
 * VARIANT index by reference and returns the frame as a VARIANT.
 */
namespace mshtml;

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[DefaultMember("item")]
[Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
[TypeIdentifier]
public interface IHTMLFramesCollection2
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(0)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object item([MarshalAs(UnmanagedType.Struct)][In] ref object pvarIndex);
}
