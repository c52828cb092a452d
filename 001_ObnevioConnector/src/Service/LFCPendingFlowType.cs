/*
 * Two kinds of pending flow, SwitchWindow at 0 as the default and GrabControl at 1.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Service
{
    public enum LFCPendingFlowType
    {
        SwitchWindow,
        GrabControl
    }

}
