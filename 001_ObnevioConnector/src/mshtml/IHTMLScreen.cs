namespace mshtml;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The screen of a window; callers cast it to IHTMLScreen2 for the DPI values.
/// </summary>
[ComImport]
[Guid("3050F35C-98B5-11CF-BB82-00AA00BDCE0B")]
[TypeIdentifier]
public interface IHTMLScreen
{
}
