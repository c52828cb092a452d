// TODO(issue: repository works): to be written
namespace Obnevio.Connector.Service
{
    internal class StartBusinessProcessOnOpenDoc : IWork
    {
        public StartBusinessProcessOnOpenDoc(LFCStepDef workerDef) { }

        public string WorkName { get { return null; } }

        public bool Execute(FlowContext context) { throw new CALDADORServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR); }
    }
}
