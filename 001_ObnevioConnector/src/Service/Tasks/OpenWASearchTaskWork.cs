using Obnevio.Connector.Utils;
using System.Diagnostics;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// Web twin of OpenClientSearchTaskWork: carries out the commands of the web portal search
    /// results by opening the entry's or the search's page in the browser. Like its twin it ends
    /// only by an exception, CALDADORFlowBreakException once the flow is canceled.
    /// </summary>
    class OpenWASearchTaskWork : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWASearchTaskWork");

        private TaskFlowContext _taskFlowContext;
        private OpenWAUrlWrapper _openWAUrl;

        public OpenWASearchTaskWork(TaskFlowContext taskFlowContext, OpenWAUrlWrapper openWAUrl)
        {
            _taskFlowContext = taskFlowContext;
            _openWAUrl = openWAUrl;
        }

        public string WorkName { get { return ""; } }

        public bool Execute(FlowContext context)
        {
            ITaskNotification lastNotification = null;
            while (true)
            {
                if (lastNotification != null)
                {
                    _taskFlowContext.Notify(lastNotification);
                }
                ITaskCommand command = _taskFlowContext.WaitForNextCommand();
                if (_taskFlowContext.IsCanceled)
                {
                    throw new CALDADORFlowBreakException();
                }

                string url = null;
                if (command is OpenWAEntryComand entry)
                    url = WAUrlUtil.GetSearchOneEntryUrl(_openWAUrl.WAUrl, _openWAUrl.Repository, entry.EntryIdToOpen, entry.IsFolder);
                else if (command is OpenWASearchCommand search)
                    url = WAUrlUtil.GetSearchMultipleResults(_openWAUrl.WAUrl, _openWAUrl.Repository, search.Query);
                if (url == null)
                    continue;

                lastNotification = _taskFlowContext.GetLastNotification();
                _taskFlowContext.Notify(new LaunchingNotification());
                log.InfoFormat("open {0}", url);
                Process.Start(url);
            }
        }
    }
}
