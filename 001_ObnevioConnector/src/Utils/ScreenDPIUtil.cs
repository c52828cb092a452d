/*
 * Reads the logical pixels per inch from the WMI Win32_DesktopMonitor class and computes
 * cursor-based scale ratios, all once in the static constructor. The getters only return those
 * cached values. With several monitors, the last instance enumerated supplies the values. With
 * none, the pixel fields stay 0.
 */
using System.Management;
using System.Windows.Forms;
using SysParam = System.Windows.SystemParameters;
using SysInfo = System.Windows.Forms.SystemInformation;

namespace Obnevio.Connector.Utils
{
    internal static class ScreenDPIUtil
    {
        private const int _standardPixelsPerInch = 96;
        private static int _pixelsPerXInch, _pixelsPerYInch;
        private static float _xDpiRatio, _yDpiRatio;

        static ScreenDPIUtil()
        {
            using (ManagementClass mc = new ManagementClass("Win32_DesktopMonitor"))
            {
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    // Returning here also skips the ratio lines below, so both ratios would stay
                    // 0.
                    if (moc == null) { return; }
                    foreach (ManagementObject mo in moc)
                    {
                        // Each monitor overwrites the previous values. A null property value
                        // throws inside the static constructor, which makes every later use of the
                        // class fail with TypeInitializationException.
                        _pixelsPerXInch = int.Parse(mo.Properties["PixelsPerXLogicalInch"].Value.ToString());
                        _pixelsPerYInch = int.Parse(mo.Properties["PixelsPerYLogicalInch"].Value.ToString());
                    }
                }
            }

            // Windows Forms reports the cursor size in physical pixels and WPF reports it in
            // device-independent units, so the quotient is the display scale, for example 48 / 32
            // = 1.5. The double result is narrowed to float.
            _xDpiRatio = System.Convert.ToSingle(SysInfo.CursorSize.Width / SysParam.CursorWidth);

            _yDpiRatio = System.Convert.ToSingle(SysInfo.CursorSize.Height / SysParam.CursorHeight);
        }

        /// <summary>
        /// Gets the PixelsPerXLogicalInch of the screen.
        /// </summary>
        public static int GetPixelsPerXInch()
        {
            return _pixelsPerXInch;
        }

        /// <summary>
        /// Gets the PixelsPerYLogicalInch of the screen.
        /// </summary>
        public static int GetPixelsPerYInch()
        {
            return _pixelsPerYInch;
        }

        public static float GetXDpiRatio()
        {
            return _xDpiRatio;
        }

        public static float GetYDpiRatio()
        {
            return _yDpiRatio;
        }
    }
}
