using System;
using System.Collections.Generic;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Asks the UI to offer the user the follow-up flow FlowDef, or, with Close, to withdraw that
    /// offer.
    /// </summary>
    public class RequireUserContinueFlowEventsArgs : EventArgs
    {
        public RequireUserContinueFlowEventsArgs(CALDADORFlowDef flowDef, bool close = false)
        {
            FlowDef = flowDef;
            Close = close;
        }

        public CALDADORFlowDef FlowDef { get; private set; }

        public bool Close { get; private set; }
    }

    /// <summary>
    /// Asks the user to grab the values of controls by hand: shows the values read so far (token name to value),
    /// and hands the user's values to ResultHandler.Continue, or calls its Cancel.
    /// </summary>
    public class RequireUserGrabControlEventsArgs : EventArgs
    {
        public RequireUserGrabControlEventsArgs(FlowContext context, GrabControlTokenType tokenType, IDictionary<string, LFCTokenValue> tokenValues, IRequireUserGrabControlResultHandler resultHandler)
        {
            Context = context;
            TokenType = tokenType;
            TokenValues = tokenValues;
            ResultHandler = resultHandler;
        }

        public FlowContext Context { get; private set; }

        public GrabControlTokenType TokenType { get; private set; }

        public IDictionary<string, LFCTokenValue> TokenValues { get; private set; }

        public IRequireUserGrabControlResultHandler ResultHandler { get; private set; }
    }

    public class TriggerActionEventArgs : EventArgs
    {
        public TriggerActionEventArgs(string actionName)
        {
            ActionName = actionName;
        }

        public string ActionName { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string notification)
        {
            Notification = notification;
        }

        public string Notification { get; private set; }
    }

    /// <summary>
    /// An error on one entry of a batch (its name, the error and its id), or with no name and no
    /// error the number of entries that failed.
    /// </summary>
    public class ErrorReportArgs : EventArgs
    {
        public ErrorReportArgs(string name, Exception e, int id = -1)
        {
            Name = name;
            Error = e;
            Id = id;
        }

        public string Name { get; private set; }

        public Exception Error { get; private set; }

        public int Id { get; private set; }
    }

    public class PercentArgs : EventArgs
    {
        public PercentArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; private set; }
    }
}
