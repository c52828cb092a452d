/*
 * Command asking for a search with several hits to be shown; OpenClientSearchTaskWork answers it
 * by opening its search result dialog.
 */
using Obnevio.ClientAutomation;
using Obnevio.Connector.Configuration;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Exceptions;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using System.Security;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Service.Tasks
{
    class OpenClientSearchCommand : ITaskCommand
    {
        public OpenClientSearchCommand(string query)
        {
            Query = query;
        }

        public string Query { get; private set; }

        /// <summary>
        /// The display text is fixed and does not include Query.
        /// </summary>
        public string GetDisplayText()
        {
            return "open search in Windows client";
        }
    }
}
