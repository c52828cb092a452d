namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The error codes of the flow runtime under the names the works use; each is a code of
    /// CALDADORServiceErrorCode.
    /// </summary>
    public static class LFCServiceErrors
    {
        public const int UNEXPECTED_SYSTEM_ERROR = CALDADORServiceErrorCode.NotSupported;
        public const int QUERY_FAILED = CALDADORServiceErrorCode.FailReadControlValue;
        public const int NO_STRUCTURE_HIERARCHY_PROVIDED = CALDADORServiceErrorCode.InvalidStructureHierarchy;
        public const int NO_MATCHING_CONTROLS_IN_UI_TREE = CALDADORServiceErrorCode.ControlNotFound;
        public const int INVALID_OCR_SEARCH_REGION = CALDADORServiceErrorCode.InvalidOCRRegionNotRect;
        public const int USER_INTERRUPTED = CALDADORServiceErrorCode.ActionTerminated;
    }

    /// <summary>
    /// Ends a flow without telling the user, for example when its background task was cancelled.
    /// </summary>
    public class CALDADORFlowBreakException : CALDADORServiceException
    {
        public CALDADORFlowBreakException()
            : base(CALDADORServiceErrorCode.FlowBreak)
        {
        }
    }
}
