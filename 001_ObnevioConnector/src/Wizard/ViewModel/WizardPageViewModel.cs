using System.Windows;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// A page over one model: its name and description are the resources Step_{key}_Name and
    /// Step_{key}_Description, it takes the model's saved steps when it first shows, and it moves
    /// on when CanMoveForward holds.
    /// </summary>
    internal abstract class WizardPageViewModel<TModel> : LFCWizardPageViewModelBase
    {
        private readonly string _pageKey;

        protected WizardPageViewModel(TModel model, string pageKey)
        {
            Model = model;
            _pageKey = pageKey;
        }

        public TModel Model { get; private set; }

        public override string DisplayName => ResourceUtil.GetString("Step_" + _pageKey + "_Name");

        public override string DescriptiveText => ResourceUtil.GetString("Step_" + _pageKey + "_Description");

        protected override bool MoveNextPrepareSucceeded => CanMoveForward;

        protected override void LoadCurrentPage()
        {
            if (Model is IInitializeFromStep initializable)
            {
                InitializeFromStepHandler.Initialize(initializable);
            }
        }

        /// <summary>
        /// Lets the user pick and analyse the window of an application. A loaded application
        /// (editInProfile) is analysed again and then takes its saved steps back.
        /// </summary>
        protected bool ShowApplicationDialog(ApplicationModel application, string title, bool editInProfile)
        {
            CALDADORReadCtrlDialogViewModel dialogModel = new CALDADORReadCtrlDialogViewModel(application) { EditApplicationInProfile = editInProfile };
            CALDADORReadCtrlDialog dialog = new CALDADORReadCtrlDialog { Owner = Context.Owner, Title = title, DataContext = dialogModel };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            if (application is IInitializeFromStep initializable)
            {
                InitializeFromStepHandler.Initialize(initializable);
            }
            return true;
        }

        /// <summary>
        /// Asks for a file; null when the user cancels.
        /// </summary>
        protected string BrowseFile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            return dialog.ShowDialog(Context.Owner) == true ? dialog.FileName : null;
        }
    }
}
