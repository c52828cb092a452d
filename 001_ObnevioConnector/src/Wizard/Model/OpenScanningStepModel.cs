/*
 * Drives a four-page wizard that builds a scanning step into a repository, followed by the
 * run-process model's handling. One login model feeds both the scanning model and the run-process
 * model. CheckLFCStepCompatibilityInternal checks an existing step list, hands it to the
 * sub-models and keeps selected attributes from the first step. ToLFCStepDefInternal rebuilds the
 * step from the models' current values, reapplies the kept attributes, and passes the result
 * through the run-process model. The first page's owner window serves as parent window for the
 * login model.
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

    internal class OpenScanningStepModel : StepModelBase, IParentWindowProvider
    {
        /// <summary>
        /// Built lazily by GetWizardStepsInternal. GetParentWindow and GetParentWindowHandle index
        /// it, so the pages must be built before either method is called.
        /// </summary>
        private List<WizardStep> _steps;

        private NetworkRepositoryModel _loginModel;
        private ScanningModel _scanningModel;
        private ITokenProvider _tokenProvider;
        private RunProcessModel _runProcessModel;

        /// <summary>
        /// Holds first-step attributes whose names appear in CustomizeAttributeNames. It stays null
        /// until a check passes the type test, and on save these attributes override the generated
        /// ones.
        /// </summary>
        private List<LFCAttributeDef> _customizedAttributes;
        /// <summary>
        /// Names are matched ignoring case. WaitScanExit is the only name listed.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>()
        {
            BuiltInConstant.WaitScanExit
        };

        public OpenScanningStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptions) : base()
        {
            _tokenProvider = tokenProvider;
            _loginModel = new NetworkRepositoryModel(true, false, false);
            _scanningModel = new ScanningModel(_loginModel, tokenProvider, ScanFlags.ScanToLF);
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptions, false);
            // Scanning starts with no waiting. On save, WaitScanExit comes from the app options'
            // RunProcess flag or from a kept attribute instead.
            _scanningModel.WaitScanExit = false;
        }

        public IBusinessProcessProvider GetBusinessProcessProvider()
        {
            return _loginModel;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>();
                _steps.Add(new WizardStep(new LFCWizardNetworkRepoPageViewModel(_loginModel, false), typeof(LFCWizardNetworkRepoPageView)));
                _steps.Add(new WizardStep(new LFCWizardScanningPageViewModel(_scanningModel), typeof(LFCWizardScanningPageView)));
                _steps.Add(new WizardStep(new LFCWizardMetadataPageViewModel(_scanningModel), typeof(LFCWizardMetadataPageView)));
                _steps.Add(new WizardStep(new LFCWizardRunProcessPageViewModel(_runProcessModel, this), typeof(LFCWizardRunProcessPageView)));

                // Set once, together with the pages, so the login model can reach the owner window
                // through this object.
                _loginModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            if (steps.Length == 0)
                return false;

            // first step must be OpenLFScanning
            if (BuiltInConstant.Convert(steps[0].Type) != LFCBuiltInStep.OpenLFScanning)
                return false;

            // Both models receive the whole list, including any steps after the first, before the
            // run-process model gives the final answer.
            _loginModel.AssociatedSteps = steps;
            _scanningModel.AssociatedSteps = steps;
            _customizedAttributes = new List<LFCAttributeDef>();
            // Only the first step is scanned. A name that differs from WaitScanExit's value only
            // in letter case still matches.
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                {
                    _customizedAttributes.Add(attr);
                }
            }

            // The run-process model sees the full list, and its result is returned as is.
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef()
            {
                Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenLFScanning)
            };
            // Stored as the text of a bool: "True" only for a cloud repository, "False" otherwise.
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFRepositoryType,
                Value = Convert.ToString(_loginModel.RepositoryType == LFCRepositoryType.Cloud)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFServer,
                Value = _loginModel.ServerName.Name
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFPort,
                Value = Convert.ToString(_loginModel.ServerName.Port)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFRepository,
                Value = _loginModel.Repository
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.UseSSL,
                Value = Convert.ToString(_loginModel.UseSSL)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.WindowsAuth,
                Value = Convert.ToString(_loginModel.WindowsUser)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFDSAuth,
                Value = Convert.ToString(_loginModel.LFDSUser)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFDSAddress,
                Value = Convert.ToString(_loginModel.LFDSAddress)
            });
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.LFDSRealm,
                Value = Convert.ToString(_loginModel.LFDSRealm)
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
            List<LFCElementDef> fields= new List<LFCElementDef>();
            LFCElementDef element;
            // Each field mapping becomes its own child element with a name attribute and a value
            // attribute, in mapping order.
            foreach (FieldMappingModel fieldMap in _scanningModel.FieldMappings)
            {
                element = new LFCElementDef()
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
            // When the app options enable running a process, the scan is marked to wait for exit,
            // written as "True".
            if (_runProcessModel.AppOptions.RunProcess)
            {
                step.Attributes.Add(new LFCAttributeDef()
                {
                    Name = BuiltInConstant.WaitScanExit,
                    Value = Convert.ToString(true)
                });
            }
            // Kept attributes replace generated ones of the same name, ignoring case, and are
            // appended at the end. For example, a loaded WaitScanExit of "False" removes the
            // generated "True".
            if (_customizedAttributes != null)
            {
                foreach (LFCAttributeDef attr in _customizedAttributes)
                {
                    step.Attributes.RemoveAll(a => string.Equals(attr.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                    step.Attributes.Add(attr);
                }
            }

            // The single scanning step is handed to the run-process model, whose returned array is
            // the final result.
            return _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { step });
        }

        public Window GetParentWindow()
        {
            // Uses the owner window of the first page's context. With _steps still null this
            // throws.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // Wraps the same owner window to get its Win32 handle, which is IntPtr.Zero if that
            // window has no handle yet.
            WindowInteropHelper helper= new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return helper.Handle;
        }
    }
}
