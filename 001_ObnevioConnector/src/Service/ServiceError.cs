namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Error codes the repository works compare with: the program's own codes (CALDADORServiceErrorCode)
    /// and the repository's codes for a missing field or template.
    /// </summary>
    internal enum ServiceError
    {
        OK = 0,
        CAT_SERVICE_ABORTED = CALDADORServiceErrorCode.ActionTerminated,
        CAT_TEMPLATE_DOESNOT_EXIST = CALDADORServiceErrorCode.TemplateNotExisted,
        CAT_INVALID_FIELD_NAME = CALDADORServiceErrorCode.FieldNotExisted,
        CAT_SEARCH_PERMISSION_DENIED = CALDADORServiceErrorCode.NoSearchRight,
        RA_TEMPLATE_DOESNOT_EXIST = 9015,
        RA_FIELD_NAME_DOESNOT_EXIST = 9016
    }

    /// <summary>
    /// A document open in a viewer of the desktop client.
    /// </summary>
    internal class CurrentlyOpenDocument
    {
        /// <summary>
        /// The client's connection, to be shared through ShareConnection.
        /// </summary>
        public string ConnectionId { get; set; }

        public int DocumentId { get; set; }

        public string DocumentName { get; set; }

        public System.IntPtr WindowHandle { get; set; }

        public string RepoName { get; set; }

        public string ServerName { get; set; }
    }
}

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The import errors of ImportDocToWA under the program's codes.
    /// </summary>
    internal static class CALDADORError
    {
        public const int ImportNameMissing = CALDADORServiceErrorCode.EmptyDocName;
        public const int ImportNameTooLong = CALDADORServiceErrorCode.TooLongDocName;
        public const int ImportFullPathTooLong = CALDADORServiceErrorCode.TooLongPathName;
        public const int ImportFieldNameNotExisted = CALDADORServiceErrorCode.FieldNotExisted;
        public const int ImportSourceNotExists = CALDADORServiceErrorCode.ImportDocumentNotFound;
    }
}
