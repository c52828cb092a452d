/*
 * Shows the progress of a single import in a window bound to its view model, and brings the window
 * to the front each time the model reports progress. The Cancel button raises CancelImport, and so
 * does any close before the model is complete. A close after completion raises ClosingDialog.
 * Finish simply closes the window, so it takes the same OnClosing route.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Obnevio.Connector.Dialogs.ViewModel;

namespace Obnevio.Connector.Dialogs
{
    public partial class CALDADORSingleProgressDialog : Window
    {
        private readonly CALDADORSingleProgressDialogViewModel _viewModel;
        public event EventHandler<RoutedEventArgs> CancelImport;
        public event EventHandler<RoutedEventArgs> ClosingDialog; //when importing is over and user closes the dialog

        public CALDADORSingleProgressDialog(CALDADORSingleProgressDialogViewModel model)
            : base()
        {
            this.InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            _viewModel = model;
            // The handler is subscribed before DataContext is set; each ProgressChanged calls
            // Activate.
            _viewModel.ProgressChanged += OnProgressChanged;
            this.DataContext = model;
        }
        private void OnProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            // Activate brings the window forward again on every progress update.
            this.Activate();
        }

        public void UpdateDialogHeight(double customizedHeight)
        {
            // Lets the owner set the window height to fit its content; the value is assigned
            // exactly as given.
            this.Height = customizedHeight;
        }

        private void ClickCancelBtn(object sender, RoutedEventArgs e)
        {
            if (CancelImport != null)
                CancelImport(sender, e);
        }

        private void ClickFinishBtn(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // IsCompleted is read at close time, which decides whether the owner receives a cancel
            // or a normal close.
            if (_viewModel.IsCompleted)
            {
                if (ClosingDialog != null)
                    ClosingDialog(this, new RoutedEventArgs());
            }
            else
            {
                //close button clicked before importing is complete.
                if (CancelImport != null)
                    CancelImport(this, new RoutedEventArgs());
            }
            base.OnClosing(e);
        }
    }
}
