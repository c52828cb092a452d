/*
 * Defines the wizard step that imports files into a repository. Its page list is built once and
 * caches the repository, import, metadata and run-process pages. CheckLFCStepCompatibilityInternal
 * loads a saved step into the repository, document and run-process models. ToLFCStepDefInternal
 * writes them back in the same attribute names, and RunProcessModel wraps the result. Attributes
 * that no page edits are kept as loaded and written back unchanged. The parent window for dialogs
 * is the owner of the first page, so the pages must exist before that window is asked for.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Imports files into a repository as new documents: where the files come from (unless a
    /// screenshot is imported), the document's name, folder, volume, template and field values,
    /// and an optional process run on it. Pages: repository, import, metadata, run process.
    /// </summary>
    internal class ImportDocStepModel : StepModelBase, IParentWindowProvider
    {
        /// <summary>
        /// Settings that no page shows; a loaded step's values for them are carried through to the
        /// written step unchanged, matched by name without regard to case.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>()
        {
            BuiltInConstant.RetainEdocFileExtension, BuiltInConstant.ExtractEdocText, BuiltInConstant.GeneratePdfPages, BuiltInConstant.KeepPDFFile,
            BuiltInConstant.PdfImportMonochrome, BuiltInConstant.ConvertPdfAnnotation, BuiltInConstant.PdfImportResolution, BuiltInConstant.TimeOut,
        };

        /// <summary>
        /// Built on first use; GetParentWindow and the subclass read its first entry, so both need
        /// the list to be built.
        /// </summary>
        protected List<WizardStep> _steps;
        private readonly NetworkRepositoryModel _loginModel;
        private readonly ScanningModel _documentModel;
        private readonly RunProcessModel _runProcessModel;
        private List<LFCAttributeDef> _customizedAttributes;
        private string _sourceFilePath;

        public ImportDocStepModel(ITokenProvider tokenProvider, string fileName, bool importsSourceFiles, IApplicationOptionProvider appOptions)
            : this(new NetworkRepositoryModel(true, true, true), tokenProvider, fileName, importsSourceFiles, appOptions)
        {
        }

        protected ImportDocStepModel(IRepositoryProvider repository, ITokenProvider tokenProvider, string fileName, bool importsSourceFiles, IApplicationOptionProvider appOptions)
        {
            // Null when the repository is not a NetworkRepositoryModel; ImportToWAStepModel
            // overrides every base member that reads this field.
            _loginModel = repository as NetworkRepositoryModel;
            Repository = repository;
            ImportsSourceFiles = importsSourceFiles;
            _documentModel = new ScanningModel(repository, tokenProvider, ScanFlags.ScanToLF) { DocumentName = fileName };
            // The repository must also implement IBusinessProcessProvider, or this cast throws
            // InvalidCastException.
            _runProcessModel = new RunProcessModel(tokenProvider, (IBusinessProcessProvider)repository, appOptions, false);
        }

        protected IRepositoryProvider Repository { get; }

        /// <summary>
        /// False when the step imports a screenshot rather than files.
        /// </summary>
        public bool ImportsSourceFiles { get; }

        /// <summary>
        /// The file, or the folder whose files matching Pattern are imported; tokens allowed.
        /// </summary>
        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            set
            {
                if (value == _sourceFilePath)
                    return;
                _sourceFilePath = value;
                OnPropertyChanged(nameof(SourceFilePath));
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public string Pattern { get; set; }

        public PostProcess PostAction { get; set; }

        public string DestinationFolder { get; set; }

        /// <summary>
        /// The new document: name, folder, volume, template and field values.
        /// </summary>
        public ScanningModel Document
        {
            get { return _documentModel; }
        }

        /// <summary>
        /// Files are imported from a source path; a move needs its destination.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Example: a screenshot import with PostAction None is valid with no source; a
                // file import set to Move with a blank DestinationFolder is not.
                return (!ImportsSourceFiles || !string.IsNullOrWhiteSpace(_sourceFilePath))
                    && (PostAction != PostProcess.Move || !string.IsNullOrWhiteSpace(DestinationFolder));
            }
        }

        /// <summary>
        /// Used both to accept a loaded step and as the type written back, so a subclass changes
        /// both by overriding it.
        /// </summary>
        protected virtual LFCBuiltInStep StepType
        {
            get { return LFCBuiltInStep.ImportDoc; }
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    GetRepositoryStep(),
                    new WizardStep(new LFCWizardImportDocPageViewModel(this), typeof(LFCWizardImportDocPageView)),
                    new WizardStep(new LFCWizardMetadataPageViewModel(_documentModel), typeof(LFCWizardMetadataPageView)),
                    new WizardStep(new LFCWizardRunProcessPageViewModel(_runProcessModel, this), typeof(LFCWizardRunProcessPageView)),
                };
                // Runs once, after the list exists, because the parent window is read from its
                // first page.
                SetParentWindowProvider();
            }
            return _steps;
        }

        protected virtual WizardStep GetRepositoryStep()
        {
            return new WizardStep(new LFCWizardNetworkRepoPageViewModel(_loginModel, true), typeof(LFCWizardNetworkRepoPageView));
        }

        protected virtual void SetParentWindowProvider()
        {
            _loginModel.ParentWndProvider = this;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // An empty array or a first step of another type is rejected before any model is
            // changed.
            if (steps.Length == 0 || BuiltInConstant.Convert(steps[0].Type) != StepType)
                return false;
            ((IInitializeFromStep)Repository).AssociatedSteps = steps;
            _documentModel.InitializeFromStep(steps);
            // Recreated on each load, so loading twice does not repeat the carried attributes.
            _customizedAttributes = new List<LFCAttributeDef>();
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                // PostAction is parsed by enum name without regard to case; text that does not
                // parse leaves the current value.
                if (attr.Name == BuiltInConstant.SourceFilePath)
                    SourceFilePath = attr.Value;
                else if (attr.Name == BuiltInConstant.Pattern)
                    Pattern = attr.Value;
                else if (attr.Name == BuiltInConstant.PostAction && Enum.TryParse(attr.Value, true, out PostProcess postAction))
                    PostAction = postAction;
                else if (attr.Name == BuiltInConstant.DestinationFolder)
                    DestinationFolder = attr.Value;
                else if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                    _customizedAttributes.Add(attr);
            }
            // The result of the run-process model decides acceptance once the import settings are
            // read.
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef() { Type = BuiltInConstant.Convert(StepType) };
            // Connection attributes come first; a subclass writes its own set through the
            // override.
            AddConnectionAttributes(step);
            // The source, pattern, post-action and destination are written only for file imports.
            // Pattern is omitted when empty, None is omitted, and DestinationFolder is written
            // only for Move.
            if (ImportsSourceFiles)
            {
                step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.SourceFilePath, Value = SourceFilePath });
                if (!string.IsNullOrEmpty(Pattern))
                    step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Pattern, Value = Pattern });
                if (PostAction != PostProcess.None)
                    step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.PostAction, Value = PostAction.ToString() });
                if (PostAction == PostProcess.Move)
                    step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.DestinationFolder, Value = DestinationFolder });
            }
            // The document's name, folder, template and volume are always written, even when they
            // are null.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDocumentName, Value = _documentModel.DocumentName });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFolderPath, Value = _documentModel.FolderPath });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFTemplate, Value = _documentModel.TemplateName });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.VolumeName, Value = _documentModel.VolumeName });
            // Each field row becomes its own element holding a name and a value attribute, in the
            // layout FieldAssigningModel.InitializeFromStep reads.
            foreach (FieldMappingModel fieldMap in _documentModel.FieldMappings)
            {
                LFCElementDef element = new LFCElementDef() { Name = BuiltInConstant.LFFieldMapping };
                element.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldName, Value = fieldMap.FieldKey });
                element.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFFieldValue, Value = fieldMap.FieldValue });
                step.Elements.Add(element);
            }
            // Null until a step has been loaded; a new step has nothing to carry over.
            if (_customizedAttributes != null)
            {
                foreach (LFCAttributeDef attr in _customizedAttributes)
                    step.Attributes.Add(attr);
            }
            // The run-process model receives the single import step and returns the array that is
            // saved.
            return _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { step });
        }

        /// <summary>
        /// The repository the documents go to, as the import reads it.
        /// </summary>
        protected virtual void AddConnectionAttributes(LFCStepDef step)
        {
            // Convert.ToString gives True or False, which
            // NetworkRepositoryModel.InitializeFromStep reads back with Convert.ToBoolean; a cloud
            // repository is written as True.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepositoryType, Value = Convert.ToString(_loginModel.RepositoryType == LFCRepositoryType.Cloud) });
            // ServerName splits the Server text, so the name and port go to separate attributes;
            // loading joins them again unless the port is empty or 0.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFServer, Value = _loginModel.ServerName.Name });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFPort, Value = Convert.ToString(_loginModel.ServerName.Port) });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepository, Value = _loginModel.Repository });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.UseSSL, Value = Convert.ToString(_loginModel.UseSSL) });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowsAuth, Value = Convert.ToString(_loginModel.WindowsUser) });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSAuth, Value = Convert.ToString(_loginModel.LFDSUser) });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSAddress, Value = _loginModel.LFDSAddress });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSRealm, Value = _loginModel.LFDSRealm });
        }

        public override void Close()
        {
            // The run-process model is disposed before the base class closes.
            _runProcessModel.Dispose();
            base.Close();
        }

        public Window GetParentWindow()
        {
            // Throws if the pages have not been built, because _steps is still null.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            return new WindowInteropHelper(_steps[0].ViewModel.Context.Owner).Handle;
        }
    }
}
