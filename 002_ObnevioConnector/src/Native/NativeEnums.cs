/*
 * Values for the Windows shell file operation call. One FileOperationType picks move, copy, delete
 * or rename, and FileOperationFlags members combine with | into a ushort mask, for example
 * FOF_SILENT | FOF_NOCONFIRMATION = 0x0014.
 */
using System;

namespace Obnevio.Connector.Native
{

    /// <summary>
    /// Shell file operation type
    /// </summary>
    public enum FileOperationType : uint
    {
        FO_MOVE = 0x0001,
        FO_COPY = 0x0002,
        FO_DELETE = 0x0003,
        FO_RENAME = 0x0004,
    }

    /// <summary>
    /// Set operation flag
    /// </summary>
    [Flags]
    public enum FileOperationFlags : ushort
    {
        FOF_SILENT = 0x0004,
        FOF_NOCONFIRMATION = 0x0010,
        FOF_ALLOWUNDO = 0x0040,
        FOF_SIMPLEPROGRESS = 0x0100,
        FOF_NOERRORUI = 0x0400,
        FOF_WANTNUKEWARNING = 0x4000
    }
}
