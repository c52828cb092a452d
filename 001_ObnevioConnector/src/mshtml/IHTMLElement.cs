/*
 * An embedded COM interop declaration of an HTML element. It covers attribute access, class, id,
 * tag name, parent, inner markup and text, and children. Strings cross the boundary as BSTRs and
 * attribute values as VARIANTs. Each getter and setter repeats its property's DispId, so both
 * accessors address the same dispatch member.
 */
namespace mshtml;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLElement
{
    /// <summary>
    /// AttributeValue travels as a VARIANT, so any boxed value can be passed, and lFlags is 1 when
    /// a caller leaves it out.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(-2147417611)]
    void setAttribute(
        [In][MarshalAs(UnmanagedType.BStr)] string strAttributeName,
        [MarshalAs(UnmanagedType.Struct)][In] object AttributeValue,
        [In] int lFlags = 1);

    /// <summary>
    /// The VARIANT result is typed dynamic, so members used on it are bound at run time, and lFlags
    /// is 0 when omitted.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(-2147417610)]
    [return: MarshalAs(UnmanagedType.Struct)]
    dynamic getAttribute([MarshalAs(UnmanagedType.BStr)][In] string strAttributeName, [In] int lFlags = 0);

    [DispId(-2147417111)]
    string className
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417111)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417111)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    [DispId(-2147417110)]
    string id
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417110)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417110)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    [DispId(-2147417108)]
    string tagName
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417108)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    /// <summary>
    /// Lets callers walk up the element tree one level at a time, with each parent marshaled as an
    /// IHTMLElement interface.
    /// </summary>
    [DispId(-2147418104)]
    IHTMLElement parentElement
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147418104)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    /// <summary>
    /// Setting innerHTML replaces the element's content with parsed markup, while setting innerText
    /// below replaces it with literal text.
    /// </summary>
    [DispId(-2147417086)]
    string innerHTML
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417086)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417086)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    [DispId(-2147417085)]
    string innerText
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417085)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417085)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }

    /// <summary>
    /// The children are returned as an IDispatch typed dynamic, so indexing and length are resolved
    /// at run time rather than through a declared collection interface.
    /// </summary>
    [DispId(-2147417075)]
    dynamic children
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-2147417075)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get;
    }
}
