/*
 * Win32 window style bits; combine them with bitwise OR.
 */
namespace Obnevio.Connector.Native
{
    public enum WS_STYLES
    {
        WS_CAPTION = 0xc00000,
        WS_VISIBLE = 0x10000000,
        WS_CHILDWINDOW = 0x40000000,
        WS_MAXIMIZEBOX = 0x00010000,
        WS_MINIMIZEBOX = 0x00020000,
        WS_SYSMENU = 0x00080000,
        /// <summary>
        /// This is an extended style bit, so it goes in the extended style value.
        /// </summary>
        WS_EX_DLGMODALFRAME = 0x00000001
    }
}
