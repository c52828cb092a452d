using System.Windows.Input;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The application to write to, the controls that take the values, and how the input is
    /// committed.
    /// </summary>
    internal class CALDADORWizardWriteCtrlPageViewModel : WizardPageViewModel<ITargetApplicationProvider>
    {
        public CALDADORWizardWriteCtrlPageViewModel(ITargetApplicationProvider model)
            : base(model, "WriteCtrl")
        {
            SelectApplicationCommand = new WizardCommand(SelectApplication, null);
            AddMappingCommand = new WizardCommand(() => Application.AddMapping(), () => Application.CanAddMapping);
            RemoveMappingCommand = new WizardCommand(() => Application.RemoveMapping(), () => Application.CanRemoveMapping());
        }

        public TargetApplicationModel Application => Model.TargetApplication;

        public ICommand SelectApplicationCommand { get; private set; }

        public ICommand AddMappingCommand { get; private set; }

        public ICommand RemoveMappingCommand { get; private set; }

        /// <summary>
        /// The application is analysed (a loaded one again), and its controls and commit are valid.
        /// </summary>
        public override bool CanMoveForward => Application.ApplicationSelected && Application.AssociatedSteps == null
            && Application.WriteMappings.Count > 0 && Application.IsMappingValid && Application.IsCommitMethodValid;

        /// <summary>
        /// The selected mapping, or the commit control, writes to the control with this runtime id.
        /// </summary>
        public void PickControl(string elementId, bool forMapping)
        {
            if (forMapping)
            {
                if (Application.SelectedMapping != null)
                {
                    Application.SelectedMapping.ElementId = elementId;
                }
            }
            else if (Application.CommitControl != null)
            {
                Application.CommitControl.ElementId = elementId;
                Application.UpdateValidation();
            }
        }

        private void SelectApplication()
        {
            bool selected = Application.ApplicationSelected || Application.AssociatedSteps != null;
            ShowApplicationDialog(Application, selected ? LFCDialogRes.Title_EditTargetApp : LFCDialogRes.Title_AddTargetApp, Application.AssociatedSteps != null);
        }
    }
}
