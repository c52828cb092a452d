/*
 * Four file operations, valued 1 to 4 on a uint base; none is 0.
 */
namespace Obnevio.Connector.Native
{
    public enum FileOperationType : uint
    {
        FO_MOVE = 0x0001,
        FO_COPY = 0x0002,
        FO_DELETE = 0x0003,
        FO_RENAME = 0x0004,
    }
}
