/*
 * Defines the wizard step that scans into the document open in the desktop client, with scanning
 * and run-process pages built once. A temporary repository model lies behind both pages;
 * LoadCredential fills its server and sign-in from a dialog. Loading hands the saved steps to the
 * scanning model and keeps two unedited attributes. Writing emits the scan mode, adds a wait flag
 * when a process runs, and lets the kept attributes replace same-named ones before RunProcessModel
 * wraps the step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Scans pages into the document open in the desktop client, with an optional process run.
    /// Pages: scanning, run process.
    /// </summary>
    internal class OpenDocScanningStepModel : StepModelBase, ILoadCredential, IParentWindowProvider
    {
        /// <summary>
        /// These are carried from a loaded step into the written one, matched by name without
        /// regard to case.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>() { BuiltInConstant.WaitScanExit, BuiltInConstant.CloseAfterStore };
        private List<WizardStep> _steps;
        private readonly TemporaryRepositoryModel _loginModel;
        private readonly ScanningModel _scanningModel;
        private readonly RunProcessModel _runProcessModel;
        private List<LFCAttributeDef> _customizedAttributes;

        public OpenDocScanningStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptions)
        {
            // The repository model receives this object, and both the scanning and run-process
            // models read from that one repository.
            _loginModel = new TemporaryRepositoryModel(this);
            _scanningModel = new ScanningModel(_loginModel, tokenProvider, ScanFlags.ScanToOpenDoc);
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptions, false);
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new LFCWizardScanningPageViewModel(_scanningModel), typeof(LFCWizardScanningPageView)),
                    new WizardStep(new LFCWizardRunProcessPageViewModel(_runProcessModel, this), typeof(LFCWizardRunProcessPageView)),
                };
                // This is set once the pages exist, because the parent window is read from the
                // first page.
                _loginModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            if (steps.Length == 0 || BuiltInConstant.Convert(steps[0].Type) != LFCBuiltInStep.OpenDocScanning)
                return false;
            _scanningModel.AssociatedSteps = steps;
            // Recomputed on every load, so earlier loads leave nothing behind.
            _customizedAttributes = steps[0].Attributes.FindAll(a => CustomizeAttributeNames.Exists(r => string.Equals(a.Name, r, StringComparison.InvariantCultureIgnoreCase)));
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        /// <summary>
        /// A process run waits for the scan to end; a loaded WaitScanExit wins.
        /// </summary>
        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef() { Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenDocScanning) };
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.ScanMode, Value = _scanningModel.ScanMode.ToString() });
            // Example: with a process run, WaitScanExit True is added. If the loaded step held
            // WaitScanExit False, the loop below removes the True and adds the False, so the
            // loaded value wins.
            if (_runProcessModel.AppOptions.RunProcess)
                step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WaitScanExit, Value = Convert.ToString(true) });
            if (_customizedAttributes != null)
            {
                foreach (LFCAttributeDef attr in _customizedAttributes)
                {
                    step.Attributes.RemoveAll(a => string.Equals(attr.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                    step.Attributes.Add(attr);
                }
            }
            return _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { step });
        }

        public override void Close()
        {
            _runProcessModel.Dispose();
            base.Close();
        }

        /// <summary>
        /// Asks for the server, repository and sign-in that the run-process page reads the business
        /// processes from, pre-filled from the last answer. Cancelling returns false and changes nothing.
        /// </summary>
        public bool LoadCredential()
        {
            LFCLoginDialogWithServerRepoViewModel vm = new LFCLoginDialogWithServerRepoViewModel();
            vm.RepositoryType = _loginModel.RepositoryType;
            vm.LFServer = _loginModel.Server;
            vm.Repository = _loginModel.Repository;
            vm.UseSSL = _loginModel.UseSSL;
            // Windows and LFDS map across by name; Prompt or any other value opens the dialog on
            // LFCAuthType.Obnevio.
            if (_loginModel.AuthType == AuthenticationType.Windows)
                vm.AuthenticationType = LFCAuthType.Windows;
            else if (_loginModel.AuthType == AuthenticationType.LFDS)
                vm.AuthenticationType = LFCAuthType.LFDS;
            else
                vm.AuthenticationType = LFCAuthType.Obnevio;
            // Only the user name is pre-filled; the password read back below replaces the stored
            // one.
            vm.User = _loginModel.UserName;
            vm.LFDSAddress = _loginModel.LFDSAddress;
            vm.LFDSRealm = _loginModel.LFDSRealm;

            LFCLoginDialogWithServerRepo loginDlg = new LFCLoginDialogWithServerRepo(vm);
            loginDlg.Owner = _steps[0].ViewModel.Context.Owner;
            // Cancelling returns before any field of the repository model is written.
            if (loginDlg.ShowDialog() != true)
                return false;

            vm = loginDlg.Model;
            _loginModel.RepositoryType = vm.RepositoryType;
            _loginModel.Server = vm.LFServer;
            _loginModel.Repository = vm.Repository;
            _loginModel.UseSSL = vm.UseSSL;
            // Any dialog choice other than Windows or LFDS becomes Prompt.
            if (vm.AuthenticationType == LFCAuthType.Windows)
                _loginModel.AuthType = AuthenticationType.Windows;
            else if (vm.AuthenticationType == LFCAuthType.LFDS)
                _loginModel.AuthType = AuthenticationType.LFDS;
            else
                _loginModel.AuthType = AuthenticationType.Prompt;
            _loginModel.UserName = vm.User;
            _loginModel.Password = vm.Password;
            _loginModel.LFDSAddress = vm.LFDSAddress;
            _loginModel.LFDSRealm = vm.LFDSRealm;
            return true;
        }

        public Window GetParentWindow()
        {
            // Throws if the pages have not been built yet.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            return new WindowInteropHelper(_steps[0].ViewModel.Context.Owner).Handle;
        }
    }
}
