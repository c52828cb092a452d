/*
 * ScreenText is 1, so this enum's default value 0 has no name.
 */
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    public enum LFCWindowToken
    {
        ScreenText = 1
    }
}
