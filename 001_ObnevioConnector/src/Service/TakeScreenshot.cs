// TODO(issue: OCR/screenshot works): to be written
namespace Obnevio.Connector.Service
{
    internal class TakeScreenshot : IWork
    {
        public TakeScreenshot(LFCStepDef workerDef) { }

        public string WorkName { get { return null; } }

        public bool Execute(FlowContext context) { throw new CALDADORServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR); }
    }
}
