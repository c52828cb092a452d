using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The workflow or business process started after the action. Shown only when the action runs
    /// a process.
    /// </summary>
    internal class CALDADORWizardRunProcessPageViewModel : WizardPageViewModel<RunProcessModel>
    {
        public CALDADORWizardRunProcessPageViewModel(RunProcessModel model, IParentWindowProvider parentWindowProvider)
            : base(model, "RunProcess")
        {
            LoadWorkflowsCommand = new WizardCommand(() => Model.Workflow.LoadWorkflows(), () => !string.IsNullOrWhiteSpace(Model.Workflow.Url));
        }

        public ICommand LoadWorkflowsCommand { get; private set; }

        /// <summary>
        /// The choices of the workflow's starting entry, with their texts.
        /// </summary>
        public IEnumerable<KeyValuePair<StartingEntrySource, string>> StartingEntryOrigins { get; } = Enum.GetValues(typeof(StartingEntrySource)).Cast<StartingEntrySource>()
            .Select(s => new KeyValuePair<StartingEntrySource, string>(s, DescriptionUtil.GetDescription(typeof(StartingEntrySource), s.ToString())))
            .ToList();

        /// <summary>
        /// Both processes may be chosen only when the action offers both.
        /// </summary>
        public bool CanChooseProcess => !Model.HasSingleFollowedOption && Model.IsBusinessProcessEnabled;

        public override bool IsVisible => Model.AppOptions.RunProcess;

        public override bool CanMoveForward => Model.ProcessOption == CALDADORFollowedAction.StartBusinessProcess
            ? string.IsNullOrEmpty(((IDataErrorInfo)Model.BusinessProcess)[nameof(BusinessProcessModel.SelectedWorkflow)])
            : Model.Workflow.IsValid;

        protected override void LoadCurrentPage()
        {
            base.LoadCurrentPage();
            Model.CheckIfLoadBusinessProcess();
        }
    }
}
