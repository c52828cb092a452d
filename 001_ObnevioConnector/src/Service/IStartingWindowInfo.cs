/*
 * Read-only view of a starting window: its handle as int, its URL and its overlay resources.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using System.Collections.Generic;

namespace Obnevio.Connector.Service
{
    public interface IStartingWindowInfo
    {
        int WindowHandle { get; }

        List<OverlayControlResource> OverlayResources { get; }
        string WindowUrl { get; }
    }
}
