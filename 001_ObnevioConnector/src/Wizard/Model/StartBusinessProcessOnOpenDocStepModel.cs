/*
 * A single-page wizard step that starts a business process on the currently open document. Its
 * RunProcessModel is created in single-followed-option mode with the login model as business
 * provider, so it starts on the business-process option, and RunProcess is switched on at
 * construction. This object also supplies credentials and the parent window, and both of these
 * read _steps[0]. They therefore work only after GetWizardStepsInternal has built the page list.
 */
using Obnevio.Connector.Diagnostic;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.LFServerHelper;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Wizard.Model
{
    internal class StartBusinessProcessOnOpenDocStepModel : StepModelBase, ILoadCredential, IParentWindowProvider
    {
        public StartBusinessProcessOnOpenDocStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptions) : base()
        {
            // The login model receives this object both as credential loader and as parent window
            // provider. Because it is then passed as a non-null business provider, business
            // processes are enabled in RunProcessModel.
            _loginModel = new TemporaryRepositoryModel(this) { ParentWndProvider = this };
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptions, true);
            appOptions.RunProcess = true;
        }

        protected List<WizardStep> _steps;
        protected TemporaryRepositoryModel _loginModel;
        private RunProcessModel _runProcessModel;

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new CALDADORWizardRunProcessPageViewModel(_runProcessModel, this), typeof(CALDADORWizardRunProcessPageView)),
                };
            }

            return _steps;
        }

        /// <summary>
        /// Only a sequence of exactly one StartBusinessProcessCurrentDoc step is compatible. A
        /// longer sequence that starts with that step is still associated with the models before
        /// false is returned.
        /// </summary>
        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            var aatype = BuiltInConstant.Convert(steps[0].Type);

            if (aatype == CALDADORBuiltInStep.StartBusinessProcessCurrentDoc)
            {
                _runProcessModel.AssociatedSteps = steps;
                _runProcessModel.BusinessProcess.AssociatedSteps = steps;
            }
            else
            {
                return false;
            }
            return steps.Length == 1;
        }

        protected override CALDADORStepDef[] ToLFCStepDefInternal()
        {
            CALDADORStepDef startBusinessProcess = new CALDADORStepDef()
            {
                Type = BuiltInConstant.Convert(CALDADORBuiltInStep.StartBusinessProcessCurrentDoc),
            };

            // The business process model fills the single step's attributes and elements.
            _runProcessModel.BusinessProcess.ToLFCStep(startBusinessProcess);

            return new CALDADORStepDef[] { startBusinessProcess };
        }
        /// <summary>
        /// Copies the current login settings into the dialog model, shows the dialog modally, and
        /// copies the result back only if the user accepts. The password is not passed in, but it
        /// is read back on acceptance.
        /// </summary>
        public bool LoadCredential()
        {
            CALDADORLoginDialogWithServerRepoViewModel vm = new CALDADORLoginDialogWithServerRepoViewModel();
            vm.RepositoryType = _loginModel.RepositoryType;
            vm.LFServer = _loginModel.Server;
            vm.Repository = _loginModel.Repository;
            vm.UseSSL = _loginModel.UseSSL;
            if (_loginModel.AuthType == AuthenticationType.Windows)
            {
                vm.AuthenticationType = CALDADORAuthType.Windows;
            }
            else if (_loginModel.AuthType == AuthenticationType.LFDS)
            {
                vm.AuthenticationType = CALDADORAuthType.LFDS;
            }
            else
            {
                // Any authentication type other than Windows or LFDS is shown as Obnevio here and
                // becomes Prompt again when the dialog is accepted.
                vm.AuthenticationType = CALDADORAuthType.Obnevio;
            }

            vm.User = _loginModel.UserName;
            vm.LFDSAddress = _loginModel.LFDSAddress;
            vm.LFDSRealm = _loginModel.LFDSRealm;

            CALDADORLoginDialogWithServerRepo loginDlg = new CALDADORLoginDialogWithServerRepo(vm);
            loginDlg.Owner = _steps[0].ViewModel.Context.Owner;
            // ShowDialog returns a nullable bool. Both false and null count as a cancel and leave
            // the login model unchanged.
            if (loginDlg.ShowDialog() != true)
            {
                return false;
            }

            vm = loginDlg.Model;
            _loginModel.RepositoryType = vm.RepositoryType;
            _loginModel.Server = vm.LFServer;
            _loginModel.Repository = vm.Repository;
            _loginModel.UseSSL = vm.UseSSL;
            if (vm.AuthenticationType == CALDADORAuthType.Windows)
            {
                _loginModel.AuthType = AuthenticationType.Windows;
            }
            else if (vm.AuthenticationType == CALDADORAuthType.LFDS)
            {
                _loginModel.AuthType = AuthenticationType.LFDS;
            }
            else
            {
                _loginModel.AuthType = AuthenticationType.Prompt;
            }
            _loginModel.UserName = vm.User;
            _loginModel.Password = vm.Password;
            _loginModel.LFDSAddress = vm.LFDSAddress;
            _loginModel.LFDSRealm = vm.LFDSRealm;
            return true;
        }

        public Window GetParentWindow()
        {
            return _steps[0].ViewModel.Context.Owner;
        }

        /// <summary>
        /// WindowInteropHelper.Handle is zero when the owner window has not created its native
        /// handle yet.
        /// </summary>
        public nint GetParentWindowHandle()
        {
            WindowInteropHelper h =new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return h.Handle;
        }
    }
}
