// TODO(issue: control works): to be written
namespace Obnevio.Connector.Service
{
    internal class GrabControlAdaptor : IWork
    {
        public GrabControlAdaptor(LFCStepDef workerDef, bool ocr) { }

        public string WorkName { get { return null; } }

        public bool Execute(FlowContext context) { throw new CALDADORServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR); }
    }
}
