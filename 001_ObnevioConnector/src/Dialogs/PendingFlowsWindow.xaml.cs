/*
 * Shows the monitor service's pending flows and lets the user end the selected one. RefreshList
 * queries the list and the count on construction, on each activation and after each termination.
 * The description and the Terminate button therefore follow the service's current state.
 */
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using System;
using System.Windows;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// The follow-up flows that wait to be continued; the chosen one can be ended. The list is
    /// read again whenever the window is activated.
    /// </summary>
    internal partial class PendingFlowsWindow : Window
    {
        private readonly MonitorService _service;

        public PendingFlowsWindow(MonitorService service)
        {
            InitializeComponent();
            _service = service;
            RefreshList();
        }

        private void RefreshList()
        {
            flowList.ItemsSource = _service.GetPendingFlows();
            // The button state comes from the count, not from the list, so Terminate is disabled
            // whenever the count is zero.
            bool none = _service.GetPendingFlowCount() == 0;
            tbDescription.Text = none ? LFCDialogRes.lb_PendingFlowDlgDescNoFlow : LFCDialogRes.lb_PendingFlowsDes;
            btnTerminate.IsEnabled = !none;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void Terminate_Click(object sender, RoutedEventArgs e)
        {
            var flow = flowList.SelectedItem as CALDADORFlowDef;
            // With no flow selected, the click does nothing.
            if (flow == null) return;
            _service.TerminatePendingFlow(flow.Id);
            RefreshList();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
