/*
 * Drives a three-page wizard that builds one scanning step against a WA repository. A repository
 * model supplies the connection, and a scanning model built over it supplies the document, folder,
 * template, volume and field mapping settings. Loading accepts only a one-step list whose step has
 * the expected type. Saving rebuilds that step from the models' current values. Credential loading
 * shows a login dialog and writes the entered server, authentication and password back into the
 * repository model.
 */
namespace Obnevio.Connector.Wizard.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Interop;
    using Obnevio.Connector.Models;
    using Obnevio.Connector.Token;
    using Obnevio.Connector.Wizard.View;
    using Obnevio.Connector.Wizard.ViewModel;

    internal class OpenWAScanningStepModel : StepModelBase, ILoadCredential, IParentWindowProvider
    {
        /// <summary>
        /// Built lazily. LoadCredential and both parent-window methods read the first page's owner,
        /// so the pages must exist before any of them runs.
        /// </summary>
        private List<WizardStep> _steps;

        private WARepositoryModel _waModel;
        private ScanningModel _scanningModel;
        private ITokenProvider _tokenProvider;

        public OpenWAScanningStepModel(ITokenProvider tokenProvider)
            : base()
        {
            _tokenProvider = tokenProvider;
            _waModel = new WARepositoryModel(WARepositoryFlags.CheckWebAccessAPI, this, null);
            _scanningModel = new ScanningModel(_waModel, tokenProvider, ScanFlags.ScanToWA);
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>();
                _steps.Add(new WizardStep(new LFCWizardWARepoPageViewModel(_waModel), typeof(LFCWizardWARepoPageView)));
                _steps.Add(new WizardStep(new LFCWizardScanningPageViewModel(_scanningModel), typeof(LFCWizardScanningPageView)));
                _steps.Add(new WizardStep(new LFCWizardMetadataPageViewModel(_scanningModel), typeof(LFCWizardMetadataPageView)));

                _waModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            if (steps.Length == 0)
                return false;

            // first step must be OpenWAScanning
            if (BuiltInConstant.Convert(steps[0].Type) != LFCBuiltInStep.OpenWAScanning)
                return false;

            // The models receive the list before the length check, so a rejected multi-step list
            // has still been assigned to them.
            _waModel.AssociatedSteps = steps;
            _scanningModel.AssociatedSteps = steps;

            // must be 1 steps
            return steps.Length == 1;
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef()
            {
                Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenWAScanning)
            };
            // The connection is written as one URL from the repository model, not as the separate
            // server, port and repository attributes the repository scanning step writes.
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.Url,
                Value = _waModel.GetWAScanningUrl()
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.ScanMode,
                Value = _scanningModel.ScanMode.ToString()
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFDocumentName,
                Value = _scanningModel.DocumentName
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFFolderPath,
                Value = _scanningModel.FolderPath
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFTemplate,
                Value = _scanningModel.TemplateName
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.VolumeName,
                Value = _scanningModel.VolumeName
            });
            List<LFCElementDef> fields = new List<LFCElementDef>();
            // One child element per mapping, each holding a field name attribute and a field value
            // attribute.
            foreach (FieldMappingModel fieldMap in _scanningModel.FieldMappings)
            {
                LFCElementDef element = new LFCElementDef()
                {
                    Name = BuiltInConstant.LFFieldMapping
                };
                element.Attributes.Add(new LFCAttributeDef()
                {
                    Name = BuiltInConstant.LFFieldName,
                    Value = fieldMap.FieldKey
                });
                element.Attributes.Add(new LFCAttributeDef()
                {
                    Name = BuiltInConstant.LFFieldValue,
                    Value = fieldMap.FieldValue
                });
                fields.Add(element);
            }
            step.Elements.AddRange(fields);
            // The step is returned alone, without passing through any further model.
            return new LFCStepDef[] { step };
        }

        /// <summary>
        /// Pre-fills a login dialog from the repository model and, when it is accepted, copies the
        /// results back. Returns false on cancel and leaves the model unchanged.
        /// </summary>
        public bool LoadCredential()
        {
            Obnevio.Connector.Dialogs.ViewModel.LFCLoginDialogWithRepositoryViewModel model = new Obnevio.Connector.Dialogs.ViewModel.LFCLoginDialogWithRepositoryViewModel(_waModel.Repository);
            // Without WA API support the dialog also carries server and SSL. With support, only
            // user and auth type are pre-filled and ShowLFSInfo is turned off.
            if (!_waModel.IsWAApiSupported)
            {
                model.Server = _waModel.Server;
                model.UseSSL = _waModel.UseSSL;
                model.User = _waModel.UserName;
                model.AuthenticationType = _waModel.UseWindowsAuthentication ? LFCAuthType.Windows : LFCAuthType.Password;
            }
            else
            {
                model.User = _waModel.UserName;
                model.AuthenticationType = _waModel.UseWindowsAuthentication ? LFCAuthType.Windows : LFCAuthType.Password;
                model.ShowLFSInfo = false;
            }
            Obnevio.Connector.Dialogs.LFCLoginDialogWithRepository dlg = new Obnevio.Connector.Dialogs.LFCLoginDialogWithRepository(model);
            // The dialog is owned by the first page's window, so GetWizardStepsInternal must have
            // run first.
            dlg.Owner = _steps[0].ViewModel.Context.Owner;
            // ShowDialog returns a nullable bool, and only an explicit true counts as acceptance.
            if (dlg.ShowDialog() == true)
            {
                model = dlg.Model;
                if (!_waModel.IsWAApiSupported)
                {
                    // Server and SSL are written back only in the branch where they were
                    // pre-filled.
                    _waModel.Server = model.Server;
                    _waModel.UseSSL = model.UseSSL;
                }
                // Maps the dialog's auth value to the repository model's own enum. Any value other
                // than Windows becomes user authentication.
                _waModel.AuthType = model.AuthenticationType == LFCAuthType.Windows ? AuthenticationType.WindowsAuthentication : AuthenticationType.UserAuthentication;
                _waModel.UserName = model.User;
                _waModel.Password = model.Password;
                return true;
            }
            else
            {
                return false;
            }
        }

        public Window GetParentWindow()
        {
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // Same owner window as GetParentWindow, wrapped to read its Win32 handle, which is
            // IntPtr.Zero until the window has one.
            WindowInteropHelper helper = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return helper.Handle;
        }
    }
}
