// TODO(issue: OCR/screenshot works): to be written
namespace Obnevio.Connector.Service
{
    internal class ImportScreenshot : IWork
    {
        public ImportScreenshot(LFCStepDef workerDef) { }

        public string WorkName { get { return null; } }

        public bool Execute(FlowContext context) { throw new CALDADORServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR); }
    }
}
