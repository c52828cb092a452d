/*
 * Manages the ordered list of token builders that read values from a source application's window,
 * and the builder currently selected in the wizard. After the inherited window analysis finishes,
 * the list is rebuilt either from the tokens the analyst found or as a single empty builder. Each
 * builder's ElementChanged event is routed back here so the analyst can regenerate its path,
 * control type, name and readable contents. ToLFCStepDefInternal turns the builders into step
 * definitions, and InitializeFromStep rebuilds builders from them. Creating any builder requires
 * the inherited analyst, so both window analysis and loading depend on it being present.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Services;
using Obnevio.Connector.Utils;
using Obnevio.Connector.WindowFinder;
using Obnevio.Connector.Wpf;
using Obnevio.Wizard.Command;
using Obnevio.Wizard.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;

namespace Obnevio.Connector.Wizard.Model
{
    public class SourceApplicationModel : ApplicationModel, IInitializeFromStep
    {
        ObservableCollection<TokenBuilderModel> _tokenBuilders;
        TokenBuilderModel _selectedTokenBuilder;
        LFCWindowFinderContext _windowFinderContext;
        private bool _previewTokenValues = false;

        public SourceApplicationModel()
        {
            _tokenBuilders = new ObservableCollection<TokenBuilderModel>();
        }

        public SourceApplicationModel(SourceApplicationModel sourceApp) : base(sourceApp)
        {
            // The builder instances are shared with the source model. Only the collection holding
            // them is new.
            this._tokenBuilders = new ObservableCollection<TokenBuilderModel>(sourceApp._tokenBuilders);
            // The copy always starts with its first builder selected, or with none when the list
            // is empty, whatever the source had selected.
            this._selectedTokenBuilder = this._tokenBuilders.Count > 0 ? this._tokenBuilders[0] : null;
            this._windowFinderContext = sourceApp._windowFinderContext;
            this._previewTokenValues = sourceApp._previewTokenValues;
        }
        public ObservableCollection<TokenBuilderModel> TokenBuilders
        {
            get { return _tokenBuilders; }
        }

        public LFCTokenBuilderType DefaultTokenBuilderType
        {
            get
            {
                // With an analyst in OCR mode the default is OCR. Any other mode, or no analyst at
                // all, gives Click.
                if (_analyst != null)
                {
                    return _analyst.AnalyseMode == LFCWindowAnalyseMode.OCR ? LFCTokenBuilderType.OCR : LFCTokenBuilderType.Click;
                }
                return LFCTokenBuilderType.Click;
            }
        }

        public TokenBuilderModel SelectedTokenBuilder
        {
            get { return _selectedTokenBuilder; }
            set
            {
                // Assigning the same builder again raises no PropertyChanged event.
                if (value == _selectedTokenBuilder) return;
                _selectedTokenBuilder = value;
                OnPropertyChanged("SelectedTokenBuilder");
            }
        }

        public bool IsValid
        {
            get
            {
                // An empty list counts as valid, because All returns true when there are no items.
                return _tokenBuilders.All(t => t.IsValid);
            }
        }

        public bool IsLoadFromCommand
        {
            get;
            set;
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        public bool CanAddTokenBuilder
        {
            // Builders can only be added once an application is selected, which matches
            // CreateTokenBuilder's need for an analyst.
            get { return this.ApplicationSelected; }
        }

        public bool PreviewTokenValues
        {
            get { return _previewTokenValues; }
            set
            {
                if (value == this._previewTokenValues) return;
                this._previewTokenValues = value;
                this.OnPropertyChanged(nameof(this.PreviewTokenValues));
            }
        }
        public bool CanRemoveTokenBuilder()
        {
            if (_selectedTokenBuilder == null) return false;
            else if (_selectedTokenBuilder.Type == LFCTokenBuilderType.BuiltIn) return false;
            return true;
        }

        /// <summary>
        /// Names of element attributes that InitializeFromStep keeps as customized attributes.
        /// ToLFCStepDefInternal writes them back unchanged, so they survive a load and save.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string> { BuiltInConstant.DefaultValue, BuiltInConstant.IgnoreError, BuiltInConstant.Type, BuiltInConstant.Pattern };

        public override void OnAnalyzeWindowComplete()
        {
            // The base analysis runs first, and the finder context is then built from the window
            // element and analyst it leaves behind. Without both, the context is cleared and new
            // builders get a null context.
            base.OnAnalyzeWindowComplete();
            if (_windowElement != null && _analyst != null) _windowFinderContext = new LFCWindowFinderContext(_windowElement, _analyst, false);
            else _windowFinderContext = null;
            // Any earlier builders are discarded, together with any names the user entered.
            _tokenBuilders.Clear();
            var hasTokens = _analyst != null && _analyst.GetWindowTokens().Count > 0;
            if (hasTokens)
            {
                foreach (var token in _analyst.GetWindowTokens())
                {
                    var builder = CreateTokenBuilder();
                    builder.Type = LFCTokenBuilderType.BuiltIn;
                    builder.Step = token.Step;
                    // The resource key is built from the token's enum member name. The text it
                    // returns serves as both the control type and the token name.
                    var defaultTokenName = LFCSR.GetString("DefaultTokenName_" + Enum.GetName(typeof(LFCWindowToken), token.Token));
                    builder.ControlType = defaultTokenName;
                    builder.TokenName = defaultTokenName;
                    builder.TokenContent = token.Value; 
                    // Detected tokens get exactly one Text content whose display and sample values
                    // are both the token value.
                    builder.TokenContents.Add(new TokenContentModel(LFCControlProperty.Text, token.Value, token.Value));
                    builder.ControlProperty = LFCControlProperty.Text;
                    _tokenBuilders.Add(builder);
                }
                SelectedTokenBuilder = _tokenBuilders[0];
            }
            else
            {
                // Without an analyst, CreateTokenBuilder throws InvalidOperationException here.
                var defaultBuilder = CreateTokenBuilder();
                _tokenBuilders.Add(defaultBuilder);
                SelectedTokenBuilder = defaultBuilder;
            }
        }

        public override string GetContinueInstruction()
        {
            List<string> tokenNames = new List<string>();
            foreach (var tokenBuilder in this.TokenBuilders)
            {
                tokenNames.Add(tokenBuilder.TokenName);
            }
            // Token names are joined with a bare comma, so builders named A and B give "A,B" in
            // the instruction text.
            return String.Format(Properties.Resources.STR_READING_CONTROLS_FOR, ProcessName, String.Join(",", tokenNames));
        }

        TokenBuilderModel CreateTokenBuilder()
        {
            // Builders cannot be made before window analysis has supplied an analyst.
            // AddTokenBuilder and InitializeFromStep rely on this too.
            if (_analyst == null) throw new InvalidOperationException();
            TokenBuilderModel builder = new TokenBuilderModel(_windowFinderContext);
            // The step follows the analyst's mode: OCR mode reads a region, and any other mode
            // reads a control.
            builder.Step = _analyst.AnalyseMode == LFCWindowAnalyseMode.OCR ? LFCBuiltInStep.OcrRegion : LFCBuiltInStep.ReadControl;
            builder.Type = DefaultTokenBuilderType;
            // Every builder made here reports element picks back to this model, which fills in its
            // path and contents.
            builder.ElementChanged += OnTokenBuilderModelChanged;
            return builder;
        }

        private void OnTokenBuilderModelChanged(object sender, ElementChangedEventArgs e)
        {
            var builder = sender as TokenBuilderModel;
            try
            {
                // The analyst builds the path for the newly chosen element. A null result leaves
                // the builder untouched.
                var entity = _analyst.GeneratePath(e.NewElementId);
                if (entity != null)
                {
                    // Clearing any stored script makes ToLFCStepDefInternal generate the script
                    // from the new CSS selector instead.
                    builder.Javascript = null;
                    builder.Condition = entity.Condition;
                    builder.CSSSelector = entity.CssSelector;
                    var oldCtrlType = builder.ControlType;
                    builder.ControlType = entity.ControlType;
                    builder.IsStructure = entity.IsStructure;
                    builder.RegionRect = entity.RegionRect;
                    builder.StructureHierarchy = entity.StructureHierarcy;
                    // An empty name gets a default. A name that still equals the default for the
                    // old control type follows the control-type change, while a name the user
                    // edited is kept. For example, a builder named "Button" that changes to
                    // control type "Edit" becomes "Edit", or "Edit 2" when another builder already
                    // uses "Edit".
                    if (string.IsNullOrEmpty(builder.TokenName)) builder.TokenName = GenerateTokenName(builder, builder.ControlType);
                    else if (oldCtrlType != builder.ControlType)
                    {
                        var oldTokenName = GenerateTokenName(builder, oldCtrlType);
                        if (builder.TokenName == oldTokenName) builder.TokenName = GenerateTokenName(builder, builder.ControlType);
                    }
                    builder.TokenContents.Clear();
                    // Reset before contents are rebuilt, and then set again from the first entry
                    // below.
                    builder.ControlProperty = LFCControlProperty.Default;
                    if (entity.Properties.Count > 0)
                    {
                        // With several readable properties, each display value is prefixed with
                        // the property's description, such as "[Text] - abc", or just "[Text]"
                        // when the value is empty. A single property shows its raw value. The
                        // sample value always stays raw.
                        var bAdvanced = entity.Properties.Count > 1;
                        foreach (var tuple in entity.Properties)
                        {
                            string typeName = DescriptionUtil.GetDescription(typeof(LFCControlProperty), tuple.Item1.ToString());
                            var contentVal = tuple.Item2;
                            var sampleValue = tuple.Item2;
                            if (bAdvanced)
                            {
                                if (string.IsNullOrEmpty(contentVal)) contentVal = string.Format("[{0}]", typeName);
                                else contentVal = string.Format("[{0}] - {1}", typeName, contentVal);
                            }
                            builder.TokenContents.Add(new TokenContentModel(tuple.Item1, contentVal, sampleValue));
                        }
                    }
                    else builder.TokenContents.Add(new TokenContentModel(LFCControlProperty.Default, string.Empty, string.Empty));
                    builder.ControlProperty = builder.TokenContents[0].Property;
                    builder.TokenContent = builder.TokenContents[0].Value;
                }
            }
            catch (LFCServiceException ex)
            {
                // A service failure is shown in the builder's Condition in place of a path, and
                // the rest of the builder is left as it was.
                builder.Condition = ex.Message;
            }
        }

        string GenerateTokenName(TokenBuilderModel curToken, string ctrlType)
        {
            var baseTokenName = "DefaultTokenName_" + ctrlType;
            var defaultTokenName = LFCSR.GetString(baseTokenName);
            // When the resource is missing or only echoes its key back, the raw control type is
            // used as the name.
            if (string.IsNullOrEmpty(defaultTokenName) || defaultTokenName == baseTokenName) defaultTokenName = ctrlType;
            var tokenName = defaultTokenName;
            // The builder being named is left out, so it never clashes with its own current name.
            var otherBuilders = _tokenBuilders.Where(t => t != curToken);
            var exitedToken = otherBuilders.FirstOrDefault(t => string.Equals(t.TokenName, tokenName, StringComparison.OrdinalIgnoreCase));
            // Names are compared without regard to case, and numbering starts at 2. "Edit" is
            // tried first, then "Edit 2", then "Edit 3", until a name is free.
            int suffix = 1;
            while (exitedToken != null)
            {
                suffix++;
                tokenName = String.Format("{0} {1}", defaultTokenName, suffix);
                exitedToken = otherBuilders.FirstOrDefault(t => string.Equals(t.TokenName, tokenName, StringComparison.OrdinalIgnoreCase));
            }
            return tokenName;

        }

        /// <summary>
        /// The new builder goes at the end of the list and becomes the selected one.
        /// </summary>
        public TokenBuilderModel AddTokenBuilder()
        {
            var builder = CreateTokenBuilder();
            _tokenBuilders.Add(builder);
            SelectedTokenBuilder = builder;
            return builder;
        }

        /// <summary>
        /// CanRemoveTokenBuilder is not checked here, so calling this directly also removes
        /// built-in builders.
        /// </summary>
        public void RemoveTokenBuilder()
        {
            if (_selectedTokenBuilder != null)
            {
                var index = _tokenBuilders.IndexOf(_selectedTokenBuilder);
                _tokenBuilders.Remove(_selectedTokenBuilder);
                // The builder that moved into the freed slot becomes selected. Removing index 1 of
                // three selects the former third builder. Removing the last builder selects the
                // new last one, or nothing if the list is now empty.
                if (index < _tokenBuilders.Count)
                {
                    SelectedTokenBuilder = _tokenBuilders[index];
                }
                else
                {
                    SelectedTokenBuilder = _tokenBuilders.Count > 0 ? _tokenBuilders[_tokenBuilders.Count - 1] : null;
                }
                // revalidate other builders
                foreach (var b in _tokenBuilders)
                {
                    b.InvokeValidate();
                }
            }
        }

        /// <summary>
        /// Consecutive builders with the same Step share one step def, and a change of Step starts
        /// a new one. ReadControl, ReadControl, OcrRegion, ReadControl gives three steps holding
        /// 2, 1 and 1 elements, so builder order matters. No builders gives an empty array.
        /// </summary>
        public LFCStepDef[] ToLFCStepDefInternal()
        {
            // Consecutive builders that share a Step are grouped into one step here.
            List<LFCStepDef> stepList = new List<LFCStepDef>();
            LFCStepDef currentStep = null;
            // The starting value is never compared, because the first builder always opens a new
            // step while currentStep is null.
            LFCBuiltInStep currentStepType = LFCBuiltInStep.ReadControl; // Default step type
            foreach (var tokenBuilder in this.TokenBuilders)
            {
                LFCElementDef element = new LFCElementDef()
                {
                    Name = string.Format("%({0})", tokenBuilder.TokenName)
                };
                if (!string.IsNullOrEmpty(tokenBuilder.Condition))
                {
                    element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.Condition, Value = tokenBuilder.Condition });
                }
                if (!string.IsNullOrEmpty(tokenBuilder.RegionRect))
                {
                    element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.RegionRect, Value = tokenBuilder.RegionRect });
                }
                // A stored script takes precedence. Only when none is stored and a CSS selector
                // exists is a script generated, based on the selected control property.
                if (!string.IsNullOrEmpty(tokenBuilder.Javascript))
                {
                    element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.Javascript, Value = tokenBuilder.Javascript });
                }
                else
                {
                    if (!string.IsNullOrEmpty(tokenBuilder.CSSSelector))
                    {
                        var js = tokenBuilder.GetJSForRead(tokenBuilder.ControlProperty);
                        element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.Javascript, Value = js });
                    }
                }
                // Structure elements always record their property, even Default, while other
                // elements omit the Default property.
                if (tokenBuilder.IsStructure)
                {
                    element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.IsStructure, Value = Convert.ToString(true) });
                    if (tokenBuilder.StructureHierarchy != null)
                    {
                        foreach (var hierarcy in tokenBuilder.StructureHierarchy)
                        {
                            element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.StructureHierarchy, Value = Convert.ToString(hierarcy) });
                        }
                    }
                    element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.Property, Value = Convert.ToString(tokenBuilder.ControlProperty) });
                }
                else
                {
                    if (tokenBuilder.ControlProperty != LFCControlProperty.Default)
                        element.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.Property, Value = Convert.ToString(tokenBuilder.ControlProperty) });
                }
                // Customized attributes and child elements are appended after the generated ones,
                // in the order they are stored.
                element.Attributes.AddRange(tokenBuilder.CustomizedAttributes);
                element.Children.AddRange(tokenBuilder.CustomizedElements);
                // Add element def to step def
                if (currentStep == null || tokenBuilder.Step != currentStepType)
                {
                    if (currentStep != null)
                    {
                        stepList.Add(currentStep);
                    }
                    currentStep = new LFCStepDef()
                    {
                        Type = BuiltInConstant.Convert(tokenBuilder.Step)
                    };
                    // The preview flag is written onto every step, and only when it is true.
                    if (this.PreviewTokenValues)
                    {
                        currentStep.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.PreviewTokenValues, Value = Convert.ToString(this.PreviewTokenValues) });
                    }
                    currentStep.Elements.Add(element);
                    currentStepType = tokenBuilder.Step;
                    // A newly opened step already holds this element, so the shared add below is
                    // skipped.
                    continue;
                }
                else
                {
                    currentStep.Elements.Add(element);
                }
            }
            // The last open step is added here, because the loop only adds a step when the next
            // one begins.
            if (currentStep != null)
            {
                stepList.Add(currentStep);
            }
            return stepList.ToArray();
        }

        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Existing builders are discarded. Each element then becomes a new builder through
            // AddTokenBuilder, so an analyst is required, and the last builder loaded ends up
            // selected.
            this.TokenBuilders.Clear();
            foreach (var step in steps)
            {
                foreach (var attr in step.Attributes)
                {
                    if (attr.Name == BuiltInConstant.PreviewTokenValues)
                    {
                        // Preview is switched on if any step carries a true flag. A false value
                        // never switches it off here.
                        if (Convert.ToBoolean(attr.Value)) this.PreviewTokenValues = true;
                    }
                }
                foreach (var e in step.Elements)
                {
                    string name = e.Name;
                    // A name wrapped as "%(Invoice)" becomes "Invoice". A name without the wrapper
                    // is kept as it is.
                    if (name.StartsWith("%(") && name.EndsWith(")"))
                    {
                        name = name.Substring(2, name.Length - 3);
                    }
                    var builder = this.AddTokenBuilder();
                    // The step type from the definition overrides the mode-based step that
                    // AddTokenBuilder assigned.
                    builder.Step = BuiltInConstant.Convert(step.Type);
                    builder.Type = LFCTokenBuilderType.Loaded;
                    builder.TokenName = name;
                    builder.ControlType = "LoadFromProfile";
                    builder.TokenContent = ResourceUtil.GetString("STR_EDIT_TOKEN_CONTENT_PLACEHOLDER");
                    foreach (var attr in e.Attributes)
                    {
                        if (attr.Name == BuiltInConstant.Condition)
                        {
                            builder.Condition = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.RegionRect)
                        {
                            builder.RegionRect = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.Javascript)
                        {
                            builder.Javascript = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.IsStructure)
                        {
                            builder.IsStructure = Convert.ToBoolean(attr.Value);
                        }
                        else if (attr.Name == BuiltInConstant.StructureHierarchy)
                        {
                            builder.StructureHierarchy.Add(attr.Value);
                        }
                        else if (attr.Name == BuiltInConstant.Property)
                        {
                            string contentVal = ResourceUtil.GetString("STR_EDIT_TOKEN_CONTENT_PLACEHOLDER");
                            // Enum.Parse throws on a value that names no LFCControlProperty
                            // member. Contents get a placeholder because the live value is unknown
                            // until an element is picked.
                            LFCControlProperty property = (LFCControlProperty)Enum.Parse(typeof(LFCControlProperty), attr.Value);
                            builder.TokenContents.Add(new TokenContentModel(property, contentVal, contentVal));
                            builder.ControlProperty = property;
                        }
                        else if (CustomizeAttributeNames.Contains(attr.Name))
                        {
                            builder.CustomizedAttributes.Add(attr);
                        }
                    }
                    builder.CustomizedElements.AddRange(e.Children);
                }
            }

            // Always reports success. Failures surface as exceptions instead.
            return true;
        }

    }
}
