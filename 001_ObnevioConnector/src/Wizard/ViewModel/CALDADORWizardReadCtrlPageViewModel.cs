using System.Linq;
using System.Windows.Input;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The applications to read from, in the order the flow visits them, and the controls read in
    /// each. Shown only when the information comes from another application.
    /// </summary>
    internal class CALDADORWizardReadCtrlPageViewModel : WizardPageViewModel<ReadControlStepModel>
    {
        private SourceApplicationModel _selectedApplication;

        public CALDADORWizardReadCtrlPageViewModel(ReadControlStepModel model)
            : base(model, "ReadCtrl")
        {
            AddApplicationCommand = new WizardCommand(AddApplication, null);
            // Edit, remove and token commands need a selected application. The token commands also
            // ask that application whether a token can be added or removed.
            EditApplicationCommand = new WizardCommand(EditApplication, () => _selectedApplication != null);
            RemoveApplicationCommand = new WizardCommand(RemoveApplication, () => _selectedApplication != null);
            AddTokenCommand = new WizardCommand(() => _selectedApplication.AddTokenBuilder(), () => _selectedApplication != null && _selectedApplication.CanAddTokenBuilder);
            RemoveTokenCommand = new WizardCommand(() => _selectedApplication.RemoveTokenBuilder(), () => _selectedApplication != null && _selectedApplication.CanRemoveTokenBuilder());
        }

        public SourceApplicationModel SelectedApplication
        {
            get { return _selectedApplication; }
            set
            {
                if (value == _selectedApplication)
                    return;
                _selectedApplication = value;
                OnPropertyChanged(nameof(SelectedApplication));
            }
        }

        public ICommand AddApplicationCommand { get; private set; }

        public ICommand EditApplicationCommand { get; private set; }

        public ICommand RemoveApplicationCommand { get; private set; }

        public ICommand AddTokenCommand { get; private set; }

        public ICommand RemoveTokenCommand { get; private set; }

        /// <summary>
        /// Hidden for PullFromClient even when the information comes from another application.
        /// </summary>
        public override bool IsVisible => Model.AppOptionProvider.InformationSource == InfoSource.OtherApp
            && Model.AppOptionProvider.ActionType != CALDADORActionType.PullFromClient;

        /// <summary>
        /// Every application is analysed (a loaded one again), and every control is valid.
        /// </summary>
        public override bool CanMoveForward => Model.SourceApplications.Count > 0
            && Model.SourceApplications.All(a => a.ApplicationSelected && a.AssociatedSteps == null && a.IsValid);

        protected override void LoadCurrentPage()
        {
            // An earlier choice is kept when the page is shown again; only the first visit selects
            // the first application.
            if (_selectedApplication == null)
            {
                SelectedApplication = Model.SourceApplications.FirstOrDefault();
            }
        }

        /// <summary>
        /// The selected token reads the control with this runtime id from now on.
        /// </summary>
        public void PickControl(string elementId)
        {
            // Does nothing without a selected application and a selected token.
            TokenBuilderModel builder = _selectedApplication?.SelectedTokenBuilder;
            if (builder != null)
            {
                builder.ElementId = elementId;
            }
        }

        private void AddApplication()
        {
            SourceApplicationModel application = new SourceApplicationModel();
            // The first application added is the primary one, so the title depends on the list
            // being empty.
            string title = Model.SourceApplications.Count == 0 ? LFCDialogRes.Title_AddPrimaryApp : LFCDialogRes.Title_AddNextApp;
            if (ShowApplicationDialog(application, title, false))
            {
                Model.SourceApplications.Add(application);
                SelectedApplication = application;
            }
            else
            {
                // A cancelled dialog disposes the unused model. Only accepted applications join
                // the list, which then owns them.
                application.Dispose();
            }
        }

        private void EditApplication()
        {
            // Index 0 is the primary application.
            string title = Model.SourceApplications.IndexOf(_selectedApplication) == 0 ? LFCDialogRes.Title_EditPrimaryApp : LFCDialogRes.Title_EditNextApp;
            ShowApplicationDialog(_selectedApplication, title, _selectedApplication.AssociatedSteps != null);
        }

        private void RemoveApplication()
        {
            SourceApplicationModel application = _selectedApplication;
            Model.SourceApplications.Remove(application);
            // The removed application is disposed. The selection moves to the first application,
            // or to none when the list is empty.
            application.Dispose();
            SelectedApplication = Model.SourceApplications.FirstOrDefault();
        }
    }
}
