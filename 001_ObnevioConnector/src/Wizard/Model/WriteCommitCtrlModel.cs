using Obnevio.Connector.Service;
using Obnevio.Connector.WindowFinder;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// A control of the target window that a write step acts on: picked with the window finder
    /// (ElementId) or typed as a condition or a script. As the commit control it is pressed after
    /// the values are written.
    /// </summary>
    internal class WriteCommitCtrlModel : LFCNotifyPropertyChangedBase
    {
        private readonly IWindowAnalyst _analyst;
        private string _ctrlName;
        private string _ctrlValue;
        private string _condition;
        private string _javascript;
        private string _elementId;
        private PushDataPattern _ctrlPattern;

        public WriteCommitCtrlModel(LFCWindowFinderContext windowFinderContext, IWindowAnalyst analyst)
        {
            WindowFinderContext = windowFinderContext;
            _analyst = analyst;
        }

        public LFCWindowFinderContext WindowFinderContext { get; }

        /// <summary>
        /// The runtime id of the control picked with the window finder; its path fills Condition,
        /// the selector and the pattern.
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
                if (_analyst == null || string.IsNullOrEmpty(value))
                    return;
                try
                {
                    ControlEntity entity = _analyst.GeneratePath(value);
                    if (entity == null)
                        return;
                    Javascript = null;
                    CSSSelector = entity.CssSelector;
                    Condition = entity.Condition;
                    CtrlPattern = entity.PatternToPushData;
                    if (string.IsNullOrEmpty(CtrlName))
                        CtrlName = entity.ControlType;
                }
                catch (LFCServiceException ex)
                {
                    Condition = ex.Message;
                }
            }
        }

        /// <summary>
        /// The name shown for the control (saved as the step's hint).
        /// </summary>
        public string CtrlName
        {
            get { return _ctrlName; }
            set { Set(ref _ctrlName, value, nameof(CtrlName)); }
        }

        /// <summary>
        /// The value written: text and tokens.
        /// </summary>
        public string CtrlValue
        {
            get { return _ctrlValue; }
            set { Set(ref _ctrlValue, value, nameof(CtrlValue)); }
        }

        public string Condition
        {
            get { return _condition; }
            set { Set(ref _condition, value, nameof(Condition)); }
        }

        public string Javascript
        {
            get { return _javascript; }
            set { Set(ref _javascript, value, nameof(Javascript)); }
        }

        public string CSSSelector { get; set; }

        public PushDataPattern CtrlPattern
        {
            get { return _ctrlPattern; }
            set
            {
                if (value == _ctrlPattern)
                    return;
                _ctrlPattern = value;
                OnPropertyChanged(nameof(CtrlPattern));
            }
        }

        /// <summary>
        /// A control is known by its condition or by a script.
        /// </summary>
        public virtual bool IsValid
        {
            get { return !string.IsNullOrEmpty(_condition) || !string.IsNullOrEmpty(_javascript) || !string.IsNullOrEmpty(CSSSelector); }
        }

        /// <summary>
        /// A function of the value to write that sets the element CSSSelector finds (the commit
        /// control is clicked instead).
        /// </summary>
        public virtual string GetJavascriptForWrite()
        {
            return string.Format("function(v){{var e=document.querySelector('{0}');if(e){{e.click();}}}}", TokenBuilderModel.EscapeForScript(CSSSelector));
        }

        protected void Set(ref string field, string value, string propertyName)
        {
            if (value == field)
                return;
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(IsValid));
        }
    }
}
