using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obnevio.Connector.Models;
using Obnevio.Connector.WindowFinder;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// One token a read step fills: its name and the control it is read from, found with the
    /// window finder (ElementId) or typed as a condition, a region or a script.
    /// </summary>
    public class TokenBuilderModel : LFCNotifyPropertyChangedBase
    {
        private string _tokenName;
        private string _controlType;
        private string _condition;
        private string _cssSelector;
        private string _javascript;
        private string _regionRect;
        private string _tokenContent;
        private string _elementId;
        private LFCControlProperty _controlProperty;

        public TokenBuilderModel(LFCWindowFinderContext windowFinderContext)
        {
            WindowFinderContext = windowFinderContext;
            TokenContents = new ObservableCollection<TokenContentModel>();
            StructureHierarchy = new List<string>();
            CustomizedAttributes = new List<LFCAttributeDef>();
            CustomizedElements = new List<LFCElementDef>();
        }

        /// <summary>
        /// Raised when ElementId changes: the host turns the picked control into its path.
        /// </summary>
        public event EventHandler<ElementChangedEventArgs> ElementChanged;

        /// <summary>
        /// The window and analyst the window finder picks controls of.
        /// </summary>
        public LFCWindowFinderContext WindowFinderContext { get; }

        /// <summary>
        /// The runtime id of the control picked with the window finder.
        /// </summary>
        public string ElementId
        {
            get { return _elementId; }
            set
            {
                if (value == _elementId)
                    return;
                _elementId = value;
                OnPropertyChanged(nameof(ElementId));
                ElementChanged?.Invoke(this, new ElementChangedEventArgs { NewElementId = value });
            }
        }

        public string TokenName
        {
            get { return _tokenName; }
            set { Set(ref _tokenName, value, nameof(TokenName)); }
        }

        public string ControlType
        {
            get { return _controlType; }
            set { Set(ref _controlType, value, nameof(ControlType)); }
        }

        public string Condition
        {
            get { return _condition; }
            set { Set(ref _condition, value, nameof(Condition)); }
        }

        public string CSSSelector
        {
            get { return _cssSelector; }
            set { Set(ref _cssSelector, value, nameof(CSSSelector)); }
        }

        public string Javascript
        {
            get { return _javascript; }
            set { Set(ref _javascript, value, nameof(Javascript)); }
        }

        public string RegionRect
        {
            get { return _regionRect; }
            set { Set(ref _regionRect, value, nameof(RegionRect)); }
        }

        /// <summary>
        /// The text of the chosen content, shown as the token's sample.
        /// </summary>
        public string TokenContent
        {
            get { return _tokenContent; }
            set { Set(ref _tokenContent, value, nameof(TokenContent)); }
        }

        public LFCControlProperty ControlProperty
        {
            get { return _controlProperty; }
            set { Set(ref _controlProperty, value, nameof(ControlProperty)); }
        }

        public bool IsStructure { get; set; }

        public List<string> StructureHierarchy { get; set; }

        public LFCBuiltInStep Step { get; set; }

        public LFCTokenBuilderType Type { get; set; }

        /// <summary>
        /// The contents the picked control can be read by, one per property.
        /// </summary>
        public ObservableCollection<TokenContentModel> TokenContents { get; }

        public List<LFCAttributeDef> CustomizedAttributes { get; }

        public List<LFCElementDef> CustomizedElements { get; }

        /// <summary>
        /// A token needs a name and a control: a condition, a region or a script. Built-in tokens
        /// come with their value and need only the name.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tokenName))
                    return false;
                return Type == LFCTokenBuilderType.BuiltIn || !string.IsNullOrEmpty(_condition)
                    || !string.IsNullOrEmpty(_regionRect) || !string.IsNullOrEmpty(_javascript) || !string.IsNullOrEmpty(_cssSelector);
            }
        }

        public void InvokeValidate()
        {
            OnPropertyChanged(nameof(TokenName));
            OnPropertyChanged(nameof(IsValid));
        }

        /// <summary>
        /// A script that reads the property of the element CSSSelector finds, or an empty text.
        /// </summary>
        public string GetJSForRead(LFCControlProperty property)
        {
            string read;
            switch (property)
            {
                case LFCControlProperty.Label:
                    read = "e.innerText";
                    break;
                case LFCControlProperty.Value:
                    read = "e.value";
                    break;
                case LFCControlProperty.Toggle:
                    read = "e.checked";
                    break;
                case LFCControlProperty.Selection:
                case LFCControlProperty.SelectionItem:
                    read = "(e.selectedIndex >= 0 ? e.options[e.selectedIndex].text : '')";
                    break;
                default:
                    read = "(e.value !== undefined ? e.value : e.innerText)";
                    break;
            }
            return string.Format("(function(){{var e=document.querySelector('{0}');return e?String({1}):'';}})()", EscapeForScript(_cssSelector), read);
        }

        internal static string EscapeForScript(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void Set(ref string field, string value, string propertyName)
        {
            if (value == field)
                return;
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(IsValid));
        }

        private void Set(ref LFCControlProperty field, LFCControlProperty value, string propertyName)
        {
            if (value == field)
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
