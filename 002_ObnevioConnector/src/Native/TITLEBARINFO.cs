using System.Runtime.InteropServices;

namespace Obnevio.Connector.Native
{
    /// <summary>
    /// Field order and sizes must match the native layout; cbSize must be set before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TITLEBARINFO
    {
        public const int CCHILDREN_TITLEBAR = 5;
        public int cbSize;
        public RECT rcTitleBar;             // The coordinates of the title bar
        /// <summary>
        /// Six entries: one for the title bar itself plus five for its children.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CCHILDREN_TITLEBAR + 1)]
        public int[] rgstate;               // The states of the title bar and its buttons
    }
}
