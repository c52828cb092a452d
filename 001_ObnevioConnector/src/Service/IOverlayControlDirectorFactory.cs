/*
 * Contracts for reading a window's starting state by handle, and for getting or removing the
 * overlay director tied to a starting window, behind an enabled check.
 */
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    public interface IStartingWindowStateProvider
    {
        StartingWindowState GetWindowState(int handle);
    }

    public interface IOverlayControlDirectorFactory
    {
        bool OverlayControlEnabled();
        IOverlayControlDirector GetOverlayControlDirector(StartingWindow window);
        void RemoveOverlayControlDirector(StartingWindow window);
    }
}
