/*
 * Holds the template choice and field values a step assigns, and keeps two lists of mappings in
 * step: SelectedTemplateFields holds the fields of the chosen template and
 * SelectedIndividualFields holds all others. Changing the mode or the template name, and calling
 * LoadRepository, runs UpdateTemplateFields. That method returns every template mapping to the
 * individual list, then pulls back out the ones whose names match the template's fields.
 * InitializeFromStep fills the individual list before it sets the mode and name, so saved values
 * end up under the template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The template and field values a step assigns: keep the template, remove it or assign a new
    /// one, the values of that template's fields and of fields chosen one by one. Templates and
    /// fields come from the repository model.
    /// </summary>
    internal class FieldAssigningModel : LFCNotifyPropertyChangedBase, IInitializeFromStep
    {
        private readonly IRepositoryProvider _repository;
        private readonly bool _templateRequired;
        private AssignTemplateMode _assignTemplateValueMode;
        private string _templateName;
        private bool _removeOriginalFields;

        public FieldAssigningModel(ITokenProvider tokenProvider, IRepositoryProvider repository, bool templateRequired)
        {
            _repository = repository;
            _templateRequired = templateRequired;
            _assignTemplateValueMode = AssignTemplateMode.Keep;
            SelectedIndividualFields = new ObservableCollection<LFFieldValueMappingModel>();
            SelectedTemplateFields = new ObservableCollection<LFFieldValueMappingModel>();
        }

        public AssignTemplateMode AssignTemplateValueMode
        {
            get { return _assignTemplateValueMode; }
            set
            {
                if (value == _assignTemplateValueMode)
                    return;
                _assignTemplateValueMode = value;
                OnPropertyChanged(nameof(AssignTemplateValueMode));
                // IsTemplateValid depends on the mode, so bound views must re-read it;
                // UpdateTemplateFields then rebuilds the template list for the new mode.
                OnPropertyChanged(nameof(IsTemplateValid));
                UpdateTemplateFields();
            }
        }

        /// <summary>
        /// Setting a template of the repository lists its fields in SelectedTemplateFields; a field
        /// chosen one by one before moves there with its value.
        /// </summary>
        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                if (value == _templateName)
                    return;
                _templateName = value;
                OnPropertyChanged(nameof(TemplateName));
                OnPropertyChanged(nameof(IsTemplateValid));
                UpdateTemplateFields();
            }
        }

        public bool RemoveOriginalFields
        {
            get { return _removeOriginalFields; }
            set
            {
                if (value == _removeOriginalFields)
                    return;
                _removeOriginalFields = value;
                OnPropertyChanged(nameof(RemoveOriginalFields));
            }
        }

        public ObservableCollection<LFFieldValueMappingModel> SelectedIndividualFields { get; }

        public ObservableCollection<LFFieldValueMappingModel> SelectedTemplateFields { get; }

        /// <summary>
        /// A new template needs its name; so does any step that requires a template.
        /// </summary>
        public bool IsTemplateValid
        {
            // Example: mode Keep with no template required gives true even with a null name;
            // AssignNewTemplate with an empty name gives false, and so does any mode without a
            // name once _templateRequired is true.
            get { return (_assignTemplateValueMode != AssignTemplateMode.AssignNewTemplate && !_templateRequired) || !string.IsNullOrEmpty(_templateName); }
        }

        public ICollection<LFTemplateModel> AllTemplates
        {
            get { return _repository.GetAllTemplate(); }
        }

        public IParentWindowProvider ParentWndProvider { get; set; }

        public LFCStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Signs in to read the repository's lists when they are not read yet or the repository
        /// changed.
        /// </summary>
        public void LoadRepository()
        {
            // Lists are reloaded only when the repository changed or was never read; otherwise the
            // lists already held are reused.
            if (_repository.IsRepositoryChanged() || !_repository.GerneralOptionsLoaded)
                _repository.LoadGerneralOptions();
            // Raised even without a reload, so bound lists re-read AllTemplates; the template
            // fields are rebuilt because the chosen template may only now be found.
            OnPropertyChanged(nameof(AllTemplates));
            UpdateTemplateFields();
        }

        /// <summary>
        /// Reads the template mode, the new template and the field values of the first step.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only the first step is read; an empty array throws IndexOutOfRangeException.
            LFCStepDef step = steps[0];
            SelectedIndividualFields.Clear();
            SelectedTemplateFields.Clear();
            foreach (LFCElementDef element in step.Elements)
            {
                if (element.Name != BuiltInConstant.LFFieldMapping)
                    continue;
                LFFieldValueMappingModel mapping = new LFFieldValueMappingModel();
                // A mode that is not an integer is skipped, and the mapping keeps its default
                // mode.
                foreach (LFCAttributeDef attr in element.Attributes)
                {
                    if (attr.Name == BuiltInConstant.LFFieldName)
                        mapping.FieldName = attr.Value;
                    else if (attr.Name == BuiltInConstant.LFFieldValue)
                        mapping.FieldValue = attr.Value;
                    else if (attr.Name == BuiltInConstant.AssignFieldValueMode && int.TryParse(attr.Value, out int mode))
                        mapping.AssignFieldMode = (AssignFieldMode)mode;
                }
                SelectedIndividualFields.Add(mapping);
            }
            // These go through the property setters, so each mode or name change reruns
            // UpdateTemplateFields over the mappings just read. XmlConvert.ToBoolean throws
            // FormatException on text it does not accept.
            foreach (LFCAttributeDef attr in step.Attributes)
            {
                if (attr.Name == BuiltInConstant.AssignTemplateMode && int.TryParse(attr.Value, out int mode))
                    AssignTemplateValueMode = (AssignTemplateMode)mode;
                else if (attr.Name == BuiltInConstant.NewTemplate)
                    TemplateName = attr.Value;
                else if (attr.Name == BuiltInConstant.RemoveOldFields)
                    RemoveOriginalFields = XmlConvert.ToBoolean(attr.Value);
            }
            return true;
        }

        private void UpdateTemplateFields()
        {
            // Template mappings go back first, with their values, so switching to another template
            // or away from one keeps what was typed.
            foreach (LFFieldValueMappingModel mapping in SelectedTemplateFields)
                SelectedIndividualFields.Add(mapping);
            SelectedTemplateFields.Clear();
            if (_assignTemplateValueMode != AssignTemplateMode.AssignNewTemplate || string.IsNullOrEmpty(_templateName))
                return;
            // Names are compared without regard to case and the first match wins; a name the
            // repository lacks leaves the template list empty.
            LFTemplateModel template = AllTemplates.FirstOrDefault(t => string.Equals(t.ValueName, _templateName, StringComparison.OrdinalIgnoreCase));
            if (template == null)
                return;
            foreach (LFFieldModel field in template.Fields)
            {
                // Example: the individual mapping "invoice no" with value A1 and the template
                // field "Invoice No" give the template mapping "Invoice No" with value A1. Without
                // a match, an empty mapping is made. Only the first of two same-named mappings
                // moves.
                LFFieldValueMappingModel mapping = SelectedIndividualFields.FirstOrDefault(m => string.Equals(m.FieldName, field.Name, StringComparison.OrdinalIgnoreCase));
                if (mapping != null)
                    SelectedIndividualFields.Remove(mapping);
                else
                    mapping = new LFFieldValueMappingModel();
                mapping.FieldName = field.Name;
                SelectedTemplateFields.Add(mapping);
            }
        }
    }
}
