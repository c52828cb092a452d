/*
 * Native window style bits, a DPI awareness enum and a title bar struct laid out for Win32
 * marshalling.
 */
using Obnevio.Connector.Service.OCR;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Windows;

namespace Obnevio.Connector.Native
{
    public enum WS_STYLES
    {
        /// <summary>
        /// WS_CAPTION is two bits, so match it with (style &amp; WS_CAPTION) == WS_CAPTION, not a
        /// non-zero test.
        /// </summary>
        WS_CAPTION = 0xC00000,     /* WS_BORDER | WS_DLGFRAME  */
        WS_VISIBLE = 0x10000000,
        WS_CHILDWINDOW = 0x40000000,
        WS_MAXIMIZEBOX = 0x00010000,
        WS_MINIMIZEBOX = 0x00020000,
        WS_SYSMENU = 0x00080000,
        WS_EX_DLGMODALFRAME = 0x00000001,     /* Double border           */
    }

    public enum PROCESS_DPI_AWARENESS : uint
    {
        Process_DPI_Unaware = 0,
        Process_System_DPI_Aware = 1,
        Process_Per_Monitor_DPI_Aware = 2
    }

    public struct TITLEBARINFO
    {
        public const int CCHILDREN_TITLEBAR = 5;
        public int cbSize;
        public RECT rcTitleBar;
        /// <summary>
        /// ByValArray inlines 5 + 1 = 6 ints into the struct, so rgstate needs six elements when
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CCHILDREN_TITLEBAR + 1)]
        public int[] rgstate;
    }
}
