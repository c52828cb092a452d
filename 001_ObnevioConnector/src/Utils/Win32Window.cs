/*
 * Wraps a raw window handle as an IWin32Window, so it can be passed where Windows Forms expects an
 * owner window, such as ShowDialog.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Obnevio.Connector.Utils
{
    internal class Win32Window : IWin32Window
    {
        private IntPtr _handle;
        public Win32Window(IntPtr ptr)
        {
            _handle = ptr;
        }
        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
        }
    }
}
