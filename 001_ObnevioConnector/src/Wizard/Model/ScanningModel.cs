/*
 * Holds the settings of a scanning step: document name, folder, template, volume, scan mode and a
 * list of field-to-value mappings. It reads them from a saved step through InitializeFromStep and
 * raises change notifications for each edit. Template and volume lists, and whether mappings may
 * be edited, come from the shared repository provider. LoadRepository refreshes those lists and
 * must run before they hold anything for a repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Where and how a scanning step stores the scanned document: name, folder, volume, scan mode,
    /// template and field values. Templates, fields and volumes come from the repository model.
    /// </summary>
    internal class ScanningModel : LFCNotifyPropertyChangedBase, IMetadata, IInitializeFromStep
    {
        /// <summary>
        /// Shared with the other pages of the step, so its loaded lists and repository-change
        /// tracking are shared too.
        /// </summary>
        private readonly IRepositoryProvider _repository;
        private string _documentName;
        private string _folderPath;
        private string _templateName;
        private string _volumeName;
        private LFCScanMode _scanMode;
        private FieldMappingModel _selectedFieldMapping;

        public ScanningModel(IRepositoryProvider repository, ITokenProvider tokenProvider, ScanFlags flags)
        {
            _repository = repository;
            Flags = flags;
            FieldMappings = new ObservableCollection<FieldMappingModel>();
        }

        public ScanFlags Flags { get; }

        public string DocumentName
        {
            get { return _documentName; }
            // Every text property goes through Set, which also re-raises IsValid because the name
            // decides validity.
            set { Set(ref _documentName, value, nameof(DocumentName)); }
        }

        public string FolderPath
        {
            get { return _folderPath; }
            set { Set(ref _folderPath, value, nameof(FolderPath)); }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { Set(ref _templateName, value, nameof(TemplateName)); }
        }

        public string VolumeName
        {
            get { return _volumeName; }
            set { Set(ref _volumeName, value, nameof(VolumeName)); }
        }

        public LFCScanMode ScanMode
        {
            get { return _scanMode; }
            set
            {
                // Unchanged values raise no notification.
                if (value == _scanMode)
                    return;
                _scanMode = value;
                OnPropertyChanged(nameof(ScanMode));
            }
        }

        public bool WaitScanExit { get; set; }

        public ObservableCollection<FieldMappingModel> FieldMappings { get; }

        public FieldMappingModel SelectedFieldMapping
        {
            get { return _selectedFieldMapping; }
            set
            {
                if (value == _selectedFieldMapping)
                    return;
                _selectedFieldMapping = value;
                OnPropertyChanged(nameof(SelectedFieldMapping));
                // HasSelectedFieldMapping is derived from the selection, so it is raised whenever
                // the selection changes.
                OnPropertyChanged(nameof(HasSelectedFieldMapping));
            }
        }

        public bool HasSelectedFieldMapping
        {
            get { return _selectedFieldMapping != null; }
        }

        public bool CanAddRemoveFieldMapping
        {
            // Mappings can be added or removed only after the repository's templates and fields
            // have been read.
            get { return _repository.GerneralOptionsLoaded; }
        }

        /// <summary>
        /// A new document needs a name; pages scanned into the open document need none.
        /// </summary>
        public bool IsValid
        {
            // With ScanToOpenDoc no name is needed; otherwise a name made only of spaces counts as
            // missing.
            get { return Flags == ScanFlags.ScanToOpenDoc || !string.IsNullOrWhiteSpace(_documentName); }
        }

        /// <summary>
        /// Each field value needs its field.
        /// </summary>
        public bool IsMetadataValid
        {
            // An empty mapping list is valid; a mapping whose field key is null or empty makes the
            // whole list invalid.
            get { return FieldMappings.All(m => !string.IsNullOrEmpty(m.FieldKey)); }
        }

        public ICollection<LFTemplateModel> AllTemplates
        {
            get { return _repository.GetAllTemplate(); }
        }

        public ICollection<LFVolumeModel> AllVolumes
        {
            get { return _repository.GetAllVolumes(); }
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Signs in to read the repository's lists when they are not read yet or the repository
        /// changed.
        /// </summary>
        public void LoadRepository()
        {
            // IsRepositoryChanged is evaluated first on each call, so the last-seen server and
            // repository are updated even when the options are already loaded.
            if (_repository.IsRepositoryChanged() || !_repository.GerneralOptionsLoaded)
                _repository.LoadGerneralOptions();
            // The lists and the edit flag are re-announced even without a reload, so bound
            // controls pick up options another page loaded.
            OnPropertyChanged(nameof(AllTemplates));
            OnPropertyChanged(nameof(AllVolumes));
            OnPropertyChanged(nameof(CanAddRemoveFieldMapping));
        }

        public void AddFieldMapping()
        {
            FieldMappingModel mapping = new FieldMappingModel();
            FieldMappings.Add(mapping);
            // The new mapping becomes the selection, so it can be edited at once.
            SelectedFieldMapping = mapping;
        }

        public void RemoveFieldMapping()
        {
            if (_selectedFieldMapping == null)
                return;
            int index = FieldMappings.IndexOf(_selectedFieldMapping);
            FieldMappings.Remove(_selectedFieldMapping);
            // The item that moves into the removed slot is selected: removing index 1 of 3 selects
            // the former index 2, and removing index 2 of 3 leaves 2 items, so 2 is not below the
            // count and the selection becomes null.
            SelectedFieldMapping = index < FieldMappings.Count ? FieldMappings[index] : null;
        }

        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only the first step is read, so the array must hold at least one step.
            LFCStepDef step = steps[0];
            foreach (LFCAttributeDef attr in step.Attributes)
            {
                // Names match exactly; unknown attributes are ignored, and a scan mode that does
                // not parse leaves ScanMode unchanged.
                if (attr.Name == BuiltInConstant.LFDocumentName)
                    DocumentName = attr.Value;
                else if (attr.Name == BuiltInConstant.LFFolderPath)
                    FolderPath = attr.Value;
                else if (attr.Name == BuiltInConstant.LFTemplate)
                    TemplateName = attr.Value;
                else if (attr.Name == BuiltInConstant.VolumeName)
                    VolumeName = attr.Value;
                else if (attr.Name == BuiltInConstant.ScanMode && Enum.TryParse(attr.Value, out LFCScanMode mode))
                    ScanMode = mode;
            }
            // Mappings are replaced rather than appended, so loading a step twice does not
            // duplicate them.
            FieldMappings.Clear();
            foreach (LFCElementDef element in step.Elements)
            {
                if (element.Name != BuiltInConstant.LFFieldMapping)
                    continue;
                // A mapping element without a field-name attribute gets a null key, which makes
                // IsMetadataValid false.
                FieldMappings.Add(new FieldMappingModel
                {
                    FieldKey = element.Attributes.Find(a => a.Name == BuiltInConstant.LFFieldName)?.Value,
                    FieldValue = element.Attributes.Find(a => a.Name == BuiltInConstant.LFFieldValue)?.Value,
                });
            }
            return true;
        }

        private void Set(ref string field, string value, string propertyName)
        {
            // The same guard as ScanMode: no notification when the text is unchanged.
            if (value == field)
                return;
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(IsValid));
        }
    }
}
