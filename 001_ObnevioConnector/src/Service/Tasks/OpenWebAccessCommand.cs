/*
 * Defines the commands and notifications exchanged with the task flow for web access entries and
 * sign-in. A CredentialRequiredNotification always carries a LoginRepositoryCommand, and both
 * search task works wait for that command type before retrying a login. ErrorOccuredNotification
 * carries no command.
 */
using System;
using System.Globalization;

namespace Obnevio.Connector.Service.Tasks
{
    class OpenWAEntryComand : ITaskCommand
    {
        public OpenWAEntryComand(int entryId, bool isFolder)
        {
            EntryIdToOpen = entryId;
            IsFolder = isFolder;
        }

        public int EntryIdToOpen { get; private set; }

        public bool IsFolder { get; private set; }

        public string GetDisplayText()
        {
            return string.Format("open entry {0}", EntryIdToOpen);
        }
    }

    class CredentialRequiredNotification : ITaskNotification
    {
        private ITaskCommand command;

        public CredentialRequiredNotification()
        {
            command = new LoginRepositoryCommand();
        }

        public bool SupportRefresh
        {
            get { return false; }
        }

        public ITaskCommand GetAssociatedCommand()
        {
            return command;
        }

        /// <summary>
        /// The template is returned unchanged, since this notice has no value to insert.
        /// </summary>
        public string GetDisplayText(string str)
        {
            return str;
        }


        public string ExtendWindowUrl
        {
            get
            {
                return null;
            }
        }
    }

    class ErrorOccuredNotification : ITaskNotification
    {
        private string _message;
        private bool _canRefresh;

        /// <summary>
        /// Refresh is offered unless canRefresh is passed as false.
        /// </summary>
        public ErrorOccuredNotification(string message, bool canRefresh = true)
        {
            _message = message;
            _canRefresh = canRefresh;
        }

        public bool SupportRefresh { get { return _canRefresh; } }

        public ITaskCommand GetAssociatedCommand()
        {
            return null;
        }

        /// <summary>
        /// The message fills placeholder {0} of the template: template "Error: {0}" with message
        /// "timeout" gives "Error: timeout".
        /// </summary>
        public string GetDisplayText(string str)
        {
            return string.Format(CultureInfo.InvariantCulture, str, _message);
        }

        public string ExtendWindowUrl
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Serves as a marker type tested with "is"; asking it for display text throws
    /// NotSupportedException.
    /// </summary>
    class LoginRepositoryCommand : ITaskCommand
    {
        public string GetDisplayText()
        {
            throw new NotSupportedException();
        }
    }
}
