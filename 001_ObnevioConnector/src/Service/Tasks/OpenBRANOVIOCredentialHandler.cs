/*
 * Adapts an OpenWAUrlWrapper to the IWACredentialRequiredHandler interface by binding the
 * FlowContext given at construction. Both session calls forward to the wrapper with that context,
 * so callers of the interface never pass the context themselves.
 */
using Obnevio.Connector.Configuration;
using Obnevio.WebAccess.ClientLib.WebAccess;
using System.Security;

namespace Obnevio.Connector.Service.Tasks
{
    class OpenBRANOVIOCredentialHandler : IWACredentialRequiredHandler
    {
        private OpenWAUrlWrapper _openWa;
        private FlowContext _context;

        public OpenBRANOVIOCredentialHandler(OpenWAUrlWrapper openWa, FlowContext context)
        {
            _openWa = openWa;
            _context = context;
        }


        public bool TryGetSession(out WebAccessClientLib connection)
        {
            return _openWa.TryGetSession(_context, out connection);
        }

        public WebAccessClientLib GetAutoLoginSession()
        {
            return _openWa.GetAutoLoginSession(_context);
        }
    }
}
