// TODO(issue: control works): to be written
namespace Obnevio.Connector.Service
{
    internal class SwitchWorkingWindow : IWork
    {
        public SwitchWorkingWindow(LFCStepDef workerDef) { }

        public string WorkName { get { return null; } }

        public bool Execute(FlowContext context) { throw new CALDADORServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR); }
    }
}
