namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Base of IHTMLDocument2; none of its own members is used.
/// </summary>
[ComImport]
[Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
[TypeIdentifier]
public interface IHTMLDocument
{
}
