/*
 * Small enums for scan mode, browser client kind and screenshot capture mode; the first member of
 * each, value 0, is its default.
 */
using System.Windows.Controls;

using Obnevio.Connector.Utils;
using System.Windows;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Models
{
    internal enum LFCScanMode { Default, Basic, Standard }
    public enum LFCChromeClients { Undefined, Others, Chrome, EdgeChromium };

    public enum ScreenshotCaptureMode
    {
        ScreenshotBySelect,
        ScreenshotByWindow,
        ScrollRegion,
        AutoScrolling
    }
}
