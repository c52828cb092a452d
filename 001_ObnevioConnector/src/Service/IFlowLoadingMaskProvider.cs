/*
 * Contract for a loading mark and an overlay icon shown per window, each call keyed by a window
 * handle passed as int; only UpdateLoadingMark returns a value, a string.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Wizard;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Obnevio.Connector.Service
{
    public interface IFlowLoadingMaskProvider
    {
        void ShowLoadingMark(int hWnd);
        void HideLoadingMark(int hWnd);
        string UpdateLoadingMark(int hWnd, string loadingTxt);
        void DisableTerminateStatus(int hWnd);
        void ShowOverlayIcon(int hWnd);
        void HideOverlayIcon(int hWnd);
    }
}
