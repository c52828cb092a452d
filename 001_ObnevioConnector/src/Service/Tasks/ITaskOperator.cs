using System.Collections.Generic;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Service.Tasks
{
    internal interface ISearchResultHandler
    {
        /// <summary>
        /// isFolder separates opening a folder from opening a document with the same id.
        /// </summary>
        void HandleOpenEntry(int entryID, bool isFolder);
        void HandleOpenSearch(string query);
    }

    /// <summary>
    /// Every member has a setter, so the results, the count and the query can be set independently
    /// of one another.
    /// </summary>
    internal interface ISearchResultsProvider
    {
        List<SearchResultDoc> ListResults { get; set; }
        int ResultsCount { get; set; }
        string ParsedQuery { get; set; }
        bool CanGetInformation { get; set; }
    }

    public interface ITaskCommand
    {
        string GetDisplayText();
    }

    public interface ITaskNotification
    {
        /// <summary>
        /// When SupportRefresh is false, calling Refresh has no meaning for this notification.
        /// </summary>
        bool SupportRefresh { get; }
        string GetDisplayText(string str);
        ITaskCommand GetAssociatedCommand();
        string ExtendWindowUrl { get; }
    }

    public interface ITaskNotificationListener
    {
        void HandleMessage(ITaskNotification message);
    }

    public interface ITaskOperator
    {
        void AddOrUpdateTaskNotificationListener(ITaskNotificationListener listener);
        void ExecuteCommand(ITaskCommand command);
        void Refresh();
        /// <summary>
        /// promptDialog asks the user to confirm first; the bool reports whether the cancel went
        /// ahead.
        /// </summary>
        bool Cancel(bool promptDialog, string message = null);
        /// <summary>
        /// immediately chooses between stopping at once and stopping after the current work.
        /// </summary>
        void Stop(bool immediately);
    }

    public interface ITaskOperatorFactory
    {
        ITaskOperator CreateTaskOperator(string flowId, int hwnd, string windowId);
    }

    public interface ITaskWorkStatusTracker
    {
        void OnTaskStatusChanged(TaskFlowContext context, TaskWorkStatus status);
    }

    public interface IWACredentialRequiredHandler
    {
        /// <summary>
        /// Returns false when no session can be obtained; GetAutoLoginSession skips the prompt.
        /// </summary>
        bool TryGetSession(out WebAccessClientLib connection);
        WebAccessClientLib GetAutoLoginSession();
    }

    /// <summary>
    /// ReadyStop marks a task that may be stopped.
    /// </summary>
    public enum TaskWorkStatus
    {
        Running,
        Waiting,
        Complete,
        ReadyStop,
        Ready
    }
}
