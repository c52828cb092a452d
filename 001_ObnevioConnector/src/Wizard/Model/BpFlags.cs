/*
 * Flag set with None 0, Disabled 1 and Retired 2, so a value marked both is 3; test each bit with
 * a mask.
 */
using System;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using static Obnevio.Connector.Native.WindowManager;

namespace Obnevio.Connector.Wizard.Model
{
    [Flags]
    public enum BpFlags
    {
        None = 0,
        Disabled = 0x1,
        Retired = 0x2
    }
}
