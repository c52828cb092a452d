/*
 * Three answers to a screenshot confirmation: Continue (0, the default), Redo and Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Obnevio.Connector.Utils;
using Obnevio.Connector.Native;
using Obnevio.Connector.Service.OCR;
using Obnevio.Connector.Service;
using Obnevio.WindowsClients.ObnevioImaging;

namespace Obnevio.Connector.WindowFinder
{
    public enum LFCScreenshotConfirmResult
    {
        Continue,
        Redo,
        Cancel,
    }
}
