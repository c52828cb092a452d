/*
 * Wires one wizard step that imports the document currently open into the repository: it builds
 * three wizard pages (template choice, field assignment, run process) over one shared login model.
 * The same login model is passed to the field-assigning and run-process models, so credentials
 * entered once serve every page. CheckLFCStepCompatibilityInternal loads a saved step definition
 * into these models, and ToLFCStepDefInternal writes their state back out as step definitions. The
 * run-process model has the last say in both directions. LoadCredential and the parent-window
 * methods both read the wizard's owner window through the first built step, so
 * GetWizardStepsInternal must run before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.Service;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using System.Windows;
using System.Windows.Interop;
using System.Xml;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// This represents the Model for importing the currently open document to Lf
    /// </summary>
    class ImportOpenDocStepModel : StepModelBase, ILoadCredential, IParentWindowProvider
    {
        // Field
        private
            List<WizardStep> _steps;
        /// <summary>
        /// Attribute names that the wizard pages do not edit but that must survive a load-then-save
        /// round trip; matched case-insensitively when loading.
        /// </summary>
        private
            static readonly List<string> CustomizeAttributeNames = new List<string>() { BuiltInConstant.Overwrite, BuiltInConstant.SaveAsNewVersion };

        // Stores the data of execution. Shared among steps
        private
            TemporaryRepositoryModel _loginModel;
        private
            FieldAssigningModel _fieldAssigningModel;
        private
            ITokenProvider _tokenProvider;
        private
            RunProcessModel _runProcessModel;

        // Model
        private
            List<LFCAttributeDef> _customizedAttributes;

        /// <summary>
        /// Construct an ImportOpenDocStepModel object from app options.
        /// </summary>
        /// <param name="tokenProvider"></param>
        /// <param name="appOptions"></param>
        public ImportOpenDocStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptions)
        {
            _tokenProvider = tokenProvider;
            // The model passes itself in, so the login model can call back into LoadCredential and
            // the parent-window methods.
            _loginModel = new TemporaryRepositoryModel(this);
            _fieldAssigningModel = new FieldAssigningModel(tokenProvider, _loginModel, false);
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptions,false);
        }

        /// <summary>
        /// Gets the wizard steps to be inserted into the wizard
        /// </summary>
        /// <returns></returns>
        protected override List<WizardStep> GetWizardStepsInternal()
        {
            // Builds the pages only once; later calls return the same list, so the page view
            // models and their state persist across navigation.
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(
                        new LFCWizardAssignTemplatePageViewModel(_fieldAssigningModel),
                        typeof(LFCWizardAssignTemplatePageView)
                        ),
                    new WizardStep(
                        new LFCWizardAssignFieldPageViewModel(_fieldAssigningModel,false),
                        typeof(LFCWizardAssignFieldPageView)
                        ),
                    new WizardStep(
                        new LFCWizardRunProcessPageViewModel(_runProcessModel,this),
                        typeof(LFCWizardRunProcessPageView)
                        )
                };

                // Set here rather than in the constructor, because the owner window is only
                // reachable through the pages' view model context.
                _loginModel.ParentWndProvider = this;
                _fieldAssigningModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // An empty definition cannot describe this step and is rejected before indexing
            // steps[0].
            if (steps.Length == 0)
            {
                return false;
            }
            if (BuiltInConstant.Convert(steps[0].Type)!= LFCBuiltInStep.ImportCurrentDoc)
            {
                return false;
            }

            // The field-assigning model keeps the whole array, including any steps after the
            // first, which the run-process model also inspects.
            _fieldAssigningModel.AssociatedSteps = steps;

            // Rebuilt on every check, so attributes from an earlier definition do not leak into
            // this one; this and the assignment above happen even if the final check returns
            // false.
            _customizedAttributes = new List<LFCAttributeDef>();
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _customizedAttributes.Add(attr);
                }
            }

            // The definition is accepted only if the run-process model also accepts it.
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef();
            step.Type = BuiltInConstant.Convert(LFCBuiltInStep.ImportCurrentDoc);
            // The mode is written as its integer value; for example, a mode whose enum value is 2
            // is stored as "2".
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.AssignTemplateMode, Value = ((int)_fieldAssigningModel.AssignTemplateValueMode).ToString() });
            if(_fieldAssigningModel.AssignTemplateValueMode == AssignTemplateMode.AssignNewTemplate)
                step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.NewTemplate, Value = _fieldAssigningModel.TemplateName });
            // With Keep no fields are removed, so the flag is written only for the other modes, as
            // "true" or "false" through XmlConvert.
            if(_fieldAssigningModel.AssignTemplateValueMode!=AssignTemplateMode.Keep)
                step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.RemoveOldFields, Value = XmlConvert.ToString(_fieldAssigningModel.RemoveOriginalFields) });

            // Null until a compatible definition has been loaded; a new step then carries no
            // customized attributes.
            if(_customizedAttributes!=null)
            {
                foreach (LFCAttributeDef attr in _customizedAttributes)
                {
                    step.Attributes.Add(attr);
                }
            }

            List<LFCElementDef> elements = new List<LFCElementDef>();
            // Individual fields are written before template fields, each as its own mapping
            // element.
            foreach (LFFieldValueMappingModel assignFieldNameValue in _fieldAssigningModel.SelectedIndividualFields)
            {
                LFCElementDef ele = new LFCElementDef() { Name = BuiltInConstant.LFFieldMapping };
                ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldName, Value = assignFieldNameValue.FieldName });
                ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldValue, Value = assignFieldNameValue.FieldValue });
                // AssignIfNotNull is the mode assumed when the attribute is missing, so it is
                // written only for other modes.
                if (assignFieldNameValue.AssignFieldMode != AssignFieldMode.AssignIfNotNull)
                    ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.AssignFieldValueMode, Value = Convert.ToString((int)assignFieldNameValue.AssignFieldMode) });
                elements.Add(ele);
            }
            foreach (LFFieldValueMappingModel assignFieldNameValue in _fieldAssigningModel.SelectedTemplateFields)
            {
                LFCElementDef ele = new LFCElementDef() { Name = BuiltInConstant.LFFieldMapping };
                ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldName, Value = assignFieldNameValue.FieldName });
                ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldValue, Value = assignFieldNameValue.FieldValue });
                if (assignFieldNameValue.AssignFieldMode != AssignFieldMode.AssignIfNotNull)
                    ele.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.AssignFieldValueMode, Value = Convert.ToString((int)assignFieldNameValue.AssignFieldMode) });
                elements.Add(ele);
            }

            step.Elements.AddRange(elements);

            // The run-process model wraps this single import step into the final array it returns.
            return _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { step });
        }

        /// <summary>
        /// Copies the stored connection settings into a login dialog and, only if the user
        /// confirms, copies the edited values back. The dialog is not pre-filled with the stored
        /// password, but the password it returns is stored.
        /// </summary>
        public bool LoadCredential()
        {
            LFCLoginDialogWithServerRepoViewModel loginModel = new LFCLoginDialogWithServerRepoViewModel();
            loginModel.RepositoryType = _loginModel.RepositoryType;
            loginModel.LFServer = _loginModel.Server;
            loginModel.Repository = _loginModel.Repository;
            loginModel.UseSSL = _loginModel.UseSSL;
            if (_loginModel.AuthType == AuthenticationType.Windows)
            {
                loginModel.AuthenticationType = LFCAuthType.Windows;
            }
            else if (_loginModel.AuthType == AuthenticationType.LFDS)
            {
                loginModel.AuthenticationType = LFCAuthType.LFDS;
            }
            else
            {
                // Any stored type other than Windows or LFDS is shown as Obnevio in the dialog.
                loginModel.AuthenticationType = LFCAuthType.Obnevio;
            }

            loginModel.User = _loginModel.UserName;
            loginModel.LFDSAddress = _loginModel.LFDSAddress;
            loginModel.LFDSRealm = _loginModel.LFDSRealm;

            LFCLoginDialogWithServerRepo loginDlg = new LFCLoginDialogWithServerRepo(loginModel);
            // The dialog is owned by the wizard window, so _steps must already exist.
            loginDlg.Owner = _steps[0].ViewModel.Context.Owner;
            bool? result = loginDlg.ShowDialog();
            // Cancel or close returns false and leaves the stored settings untouched.
            if (result != true)
            {
                return false;
            }

            loginModel = loginDlg.Model;
            _loginModel.RepositoryType = loginModel.RepositoryType;
            _loginModel.Server = loginModel.LFServer;
            _loginModel.Repository = loginModel.Repository;
            _loginModel.UseSSL = loginModel.UseSSL;
            if (loginModel.AuthenticationType == LFCAuthType.Windows)
            {
                _loginModel.AuthType = AuthenticationType.Windows;
            }
            else if (loginModel.AuthenticationType == LFCAuthType.LFDS)
            {
                _loginModel.AuthType = AuthenticationType.LFDS;
            }
            else
            {
                // Any dialog type other than Windows or LFDS is stored as Prompt.
                _loginModel.AuthType = AuthenticationType.Prompt;
            }
            _loginModel.UserName = loginModel.User;
            _loginModel.Password = loginModel.Password;
            _loginModel.LFDSAddress = loginModel.LFDSAddress;
            _loginModel.LFDSRealm = loginModel.LFDSRealm;

            return true;
        }

        #region IParentWindowProvider

        public Window GetParentWindow()
        {
            // Relies on GetWizardStepsInternal having built _steps.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the owner window's native window
            // exists.
            WindowInteropHelper interop = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return interop.Handle;
        }

        #endregion
    }
}
