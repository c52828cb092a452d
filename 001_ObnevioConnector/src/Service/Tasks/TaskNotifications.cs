namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// One hit of a background search. TargetID is the target of a shortcut, -1 otherwise.
    /// </summary>
    internal class SearchResultDoc
    {
        public string DocumentName { get; set; }
        public int EntryID { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public int TargetID { get; set; } = -1;
        public int? Ranking { get; set; }
    }

    /// <summary>
    /// A state of a background flow with nothing to act on: the caller's text is shown as it is.
    /// </summary>
    internal abstract class TaskStateNotification : ITaskNotification
    {
        public bool SupportRefresh => false;

        public string GetDisplayText(string str)
        {
            return str;
        }

        public ITaskCommand GetAssociatedCommand()
        {
            return null;
        }

        public string ExtendWindowUrl => null;
    }

    /// <summary>
    /// The result of a search is being opened.
    /// </summary>
    internal class LaunchingNotification : TaskStateNotification
    {
    }

    /// <summary>
    /// The flow signs in to the repository.
    /// </summary>
    internal class AuthenticatingNotification : TaskStateNotification
    {
    }

    /// <summary>
    /// The search runs.
    /// </summary>
    internal class SearchingNotification : TaskStateNotification
    {
    }

    /// <summary>
    /// Opens the results of a web portal search; twin of OpenClientSearchCommand.
    /// </summary>
    internal class OpenWASearchCommand : ITaskCommand
    {
        public OpenWASearchCommand(string query)
        {
            Query = query;
        }

        public string Query { get; private set; }

        public string GetDisplayText()
        {
            return "open search in web access";
        }
    }
}
