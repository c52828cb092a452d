/*
 * Holds the state of the wizard page that writes values into controls of an analyzed target
 * application, plus an optional commit action to run after the values are filled. Once the base
 * class finishes a window analysis, it builds a window-finder context from the analyzed window and
 * analyst. The write mappings and the commit control are created over that context, and the commit
 * choices offered depend on whether the target is a browser analyzed with JS. InitializeFromStep
 * rebuilds mappings and commit settings from a saved step definition, reusing AddMapping, so an
 * analyst must already exist. Validation reaches the view through IDataErrorInfo, whose indexer
 * reports only whether the commit method is valid. Changes of the selected mapping are reported
 * through both property change and the SelectedMappingChanged event.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.WindowFinder;
using Obnevio.Connector.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The model for Target Application Page
    /// </summary>
    class TargetApplicationModel : ApplicationModel, IControlBuilderHost, IDataErrorInfo, IInitializeFromStep
    {
        // normal
        private
            ITokenProvider _tokenProvider;

        //comomn
        private
            LFCWindowFinderContext _windowFinderContext;

        //write from Lf
        private
            ObservableCollection<WriteMappingModel> _writeMappings;
        /// <summary>
        /// Currently selected row; every change goes through the SelectedMapping setter, so
        /// listeners are notified.
        /// </summary>
        private
            WriteMappingModel _selectedMapping;

        // writeback
        private
            ITokenProvider _targetAppTokenProvider;
        /// <summary>
        /// Items offered for the commit-method choice; refilled by ConstructCommitMethodList after
        /// each analysis or load.
        /// </summary>
        private
            ObservableCollection<CommitMethodViewModel> _commitMethodList;
        private
            LFCCommitMethod _commitMethod;
        /// <summary>
        /// Null until an analysis produces a finder context or a step definition is loaded.
        /// </summary>
        private
            WriteCommitCtrlModel _commitControl;

        #region Common

        public event EventHandler SelectedMappingChanged;

        #endregion

        #region Write To Application from Lf

        /// <summary>
        /// Gets the collection of the WriteBackMappingModel which contains the information of target control and Lf fields.
        /// The Mapping List allows to add and delete
        /// </summary>
        public ObservableCollection<WriteMappingModel> WriteMappings
        {
            get { return _writeMappings; }
        }

        /// <summary>
        /// Store the associated step.
        /// </summary>
        public LFCStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Gets or sets the selected WriteBackMappingModel
        /// </summary>
        public WriteMappingModel SelectedMapping
        {
            get { return _selectedMapping; }
            set
            {
                // Assigning the same mapping again raises neither the property change nor the
                // event.
                if (value == _selectedMapping)
                    return;
                _selectedMapping = value;
                OnPropertyChanged("SelectedMapping");
                if (SelectedMappingChanged != null)
                {
                    SelectedMappingChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Gets whether the WriteBackMappingModel is valid. True if all mapping is valid
        /// </summary>
        public bool IsMappingValid
        {
            get
            {
                // With no mappings at all, the mapping list counts as valid.
                if (_writeMappings.Count == 0)
                    return true;
                else return _writeMappings.All(w => w.IsValid);
            }
        }

        /// <summary>
        /// Gets the token list.
        /// </summary>
        public ICollection<LFCTokenItem> Tokens
        {
            get
            {
                return _tokenProvider.GetTokens();
            }
        }



        #region Commit Method

        public bool NeedCommit
        {
            get
            {
                // Both SendKeyboardEnter and CommitControl count as needing a commit.
                return _commitMethod != LFCCommitMethod.None;
            }
        }

        /// <summary>
        /// Gets the collection of commit method. This contains the commit method avaliable.
        /// </summary>
        public ObservableCollection<CommitMethodViewModel> CommitMethodList
        {
            get { return _commitMethodList; }
        }

        /// <summary>
        /// Gets or sets the selected commit method.
        /// </summary>
        public LFCCommitMethod CommitMethod
        {
            get { return _commitMethod; }
            set
            {
                if (value == _commitMethod)
                    return;
                _commitMethod = value;
                OnPropertyChanged("CommitMethod");
                // ShowCommitControlFinder depends on the commit method, so the view is told to
                // re-read it as well.
                OnPropertyChanged("ShowCommitControlFinder");
            }
        }

        /// <summary>
        /// Returns whether the target application control is visible
        /// </summary>
        public bool ShowCommitControlFinder
        {
            // The control finder is shown only for CommitControl and only when an analysis
            // produced a finder context; after a load without analysis it stays hidden.
            get { return _commitMethod == LFCCommitMethod.CommitControl && _windowFinderContext != null; }
        }

        /// <summary>
        /// Gets the WriteCommitCtrlModel
        /// </summary>
        public WriteCommitCtrlModel CommitControl
        {
            get
            {
                return _commitControl;
            }
        }

        /// <summary>
        /// Gets whether the commit method is valid. True if the selected commit method is vaild
        /// </summary>
        public bool IsCommitMethodValid
        {
            get
            {
                if (_commitMethod == LFCCommitMethod.None)
                {
                    return true;
                }
                else if (_commitMethod == LFCCommitMethod.SendKeyboardEnter)
                {
                    return true;
                }
                else if (_commitMethod == LFCCommitMethod.CommitControl)
                {
                    // CommitControl is valid only once a commit control exists and reports itself
                    // valid; None and SendKeyboardEnter need nothing more.
                    return _commitControl != null && _commitControl.IsValid;
                }
                else
                {
                    // for debug purpose, won't happen
                    return true;
                }
            }
        }

        /// <summary>
        /// Raising CommitMethod again makes bound views query the IDataErrorInfo indexer, so a
        /// commit control that changed becomes visible as valid or invalid.
        /// </summary>
        public void UpdateValidation()
        {
            OnPropertyChanged("CommitMethod");
        }

        #endregion

        #endregion

        #region Overwrite

        public TargetApplicationModel(ITokenProvider tokenProvider)
        {
            // Replaces whatever analyse modes the base class put in the list, so this page offers
            // only JS and UIA.
            _analyseModeList.Clear();
            _analyseModeList.Add(new WindowAnalyseModeEnumMember() { Value = LFCWindowAnalyseMode.JS, Description = Utils.DescriptionUtil.GetDescription(typeof(LFCWindowAnalyseMode), LFCWindowAnalyseMode.JS.ToString()) });
            _analyseModeList.Add(new WindowAnalyseModeEnumMember() { Value = LFCWindowAnalyseMode.UIA, Description = Utils.DescriptionUtil.GetDescription(typeof(LFCWindowAnalyseMode), LFCWindowAnalyseMode.UIA.ToString()) });

            _tokenProvider = tokenProvider;

            // init write
            _writeMappings = new ObservableCollection<WriteMappingModel>();

            // Built over this model so the token provider can consult the target application page.
            _targetAppTokenProvider = new WizardTokenProvider(_tokenProvider, this);

            _commitMethodList = new ObservableCollection<CommitMethodViewModel>();
            // A new page starts with no commit action; the commit list stays empty until an
            // analysis or a load fills it.
            _commitMethod = LFCCommitMethod.None;
        }

        /// <summary>
        /// Copy all the properties without using clone
        /// </summary>
        /// <param name="targetApp"></param>
        public TargetApplicationModel(TargetApplicationModel targetApp)
            : base(targetApp)
        {
            _tokenProvider = targetApp._tokenProvider;
            _windowFinderContext = targetApp._windowFinderContext;

            // init write
            _writeMappings = new ObservableCollection<WriteMappingModel>(targetApp._writeMappings);
            // The new collection holds the same mapping objects as the source; the selection moves
            // to the first of them, or to null if there are none.
            _selectedMapping = _writeMappings.Count > 0 ? _writeMappings[0] : null;

            // A new token provider is built over this copy rather than taken over from the source,
            // so tokens are resolved against the copy.
            _targetAppTokenProvider = new WizardTokenProvider(_tokenProvider, this);

            _commitMethodList = new ObservableCollection<CommitMethodViewModel>(targetApp._commitMethodList);
            _commitMethod = targetApp._commitMethod;

            // _commitControl will remain old value
        }

        /// <summary>
        /// Go to the analyzed window and reload. Clear the list.
        /// This method is triggered after the analysis.
        /// </summary>
        public override void OnAnalyzeWindowComplete()
        {
            base.OnAnalyzeWindowComplete();

            // A finder context is built only when the analysis produced both a window element and
            // an analyst; otherwise it is cleared.
            if (_windowElement != null && _analyst != null)
            {
                _windowFinderContext = new LFCWindowFinderContext(_windowElement, _analyst, false);
            }
            else
            {
                _windowFinderContext = null;
            }

            // reset first mapping
            _writeMappings.Clear();
            AddMapping();

            _commitMethodList.Clear();
            ConstructCommitMethodList();
            // Goes through the setter so the view is told when the method changes.
            CommitMethod = LFCCommitMethod.None;

            // Without a context the previous commit control, if any, is kept.
            if (_windowFinderContext != null && _analyst != null)
            {
                _commitControl = new WriteCommitCtrlModel(_windowFinderContext, _analyst);
                OnPropertyChanged("CommitControl");
            }
            OnPropertyChanged("ShowCommitControlFinder");
        }

        public override string GetContinueInstruction()
        {
            // Control names are joined with commas without spaces; for mappings "Name" and "Date",
            // the argument becomes "Name,Date".
            List<string> ctrlNames = new List<string>();
            foreach (WriteMappingModel model in WriteMappings)
            {
                ctrlNames.Add(model.CtrlName);
            }
            return string.Format(
                Properties.Resources.STR_PUSHING_DATA_TO_CONTROL_FOR,
                this.ProcessName,
                string.Join(",", ctrlNames));
        }

        #endregion

        #region WriteBack



        /// <summary>
        /// Add a mapping. This method will be trigger by the AddMapping button.
        /// </summary>
        public WriteMappingModel AddMapping()
        {
            // A mapping cannot be created before an analyst exists; callers, including
            // InitializeFromStep, get InvalidOperationException instead.
            if (_analyst == null)
                throw new System.InvalidOperationException();
            // The context may be null here when the analysis produced no window element; the
            // mapping is created with it anyway.
            WriteMappingModel model = new WriteMappingModel(_windowFinderContext, _analyst, _targetAppTokenProvider, this);
            _writeMappings.Add(model);
            // set current selected to newly added
            SelectedMapping = model;
            return model;
        }

        /// <summary>
        /// Remove current selected mapping.
        /// </summary>
        public void RemoveMapping()
        {
            if (_selectedMapping != null)
            {
                // Index is taken before removal so the row that moves into the same position can
                // be selected next.
                int index = _writeMappings.IndexOf(_selectedMapping);

                _writeMappings.Remove(_selectedMapping);

                // Example with three rows: removing index 1 selects the row that moved to index 1;
                // removing index 2 leaves two rows, so the last one (index 1) is selected;
                // removing the only row selects null.
                if (index < _writeMappings.Count)
                {
                    SelectedMapping = _writeMappings[index];
                }
                else
                {
                    SelectedMapping = _writeMappings.Count > 0 ? _writeMappings[_writeMappings.Count - 1] : null;
                }

                // trigger one validation to available mapping after remove
                foreach (WriteMappingModel writeMapping in _writeMappings)
                {
                    // Every remaining mapping re-runs its validation, since results such as
                    // duplicate control names may depend on the row just removed.
                    writeMapping.InvokeValidate();
                }
            }
        }

        /// <summary>
        /// Gets whether can add a mapping. It only could add a mapping when there is an analyzed application and current _analyst.CurrentWindow != null
        /// </summary>
        public bool CanAddMapping
        {
            get
            {
                // Follows ApplicationSelected from the base class only; it does not look at
                // _analyst directly.
                return ApplicationSelected;
            }
        }

        /// <summary>
        /// Gets whether can remove a mapping. It only could remove a mapping when a mapping is selected.
        /// </summary>
        /// <returns></returns>
        public bool CanRemoveMapping()
        {
            if (_selectedMapping == null)
                return false;
            else
                return true;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Construct the list for commit method.
        /// </summary>
        private void ConstructCommitMethodList()
        {

            // A browser analyzed with JS gets two choices, None and committing via a control;
            // every other target also gets SendKeyboardEnter.
            if (this.IsBrowser && this._windowAnalyseMode == Models.LFCWindowAnalyseMode.JS)
            {
                _commitMethodList.Add(new CommitMethodViewModel() { Description = LocalResources.LFCDialogRes.combo_WayToEnter_DoNothing, Value = LFCCommitMethod.None });
                _commitMethodList.Add(new CommitMethodViewModel() { Description = LocalResources.LFCDialogRes.combo_WayToEnter_Browser, Value = LFCCommitMethod.CommitControl });
            }
            else
            {
                _commitMethodList.Add(new CommitMethodViewModel() { Description = LocalResources.LFCDialogRes.combo_WayToEnter_DoNothing, Value = LFCCommitMethod.None });
                _commitMethodList.Add(new CommitMethodViewModel() { Description = LocalResources.LFCDialogRes.combo_WayToEnter_Control, Value = LFCCommitMethod.CommitControl });
                _commitMethodList.Add(new CommitMethodViewModel() { Description = LocalResources.LFCDialogRes.combo_WayToEnter_Enter, Value = LFCCommitMethod.SendKeyboardEnter });
            }

        }

        /// <summary>
        /// Initialized From parsed result
        /// </summary>
        /// <param name="steps"></param>
        /// <returns></returns>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // The mapping list is rebuilt from scratch; the commit control is reused if present,
            // otherwise created without a finder context.
            this.WriteMappings.Clear();
            if (_commitControl == null)
            {
                _commitControl = new WriteCommitCtrlModel(null, null);
            }
            foreach (LFCStepDef step in steps)
            {
                // Reset for every step, so only commit elements in the last step decide the final
                // commit method.
                this.CommitMethod = LFCCommitMethod.None;
                foreach (LFCElementDef element in step.Elements)
                {
                    string elementName = element.Name;
                    // Elements are sorted by name: the commit-control element and the keyboard
                    // element set the commit method, and every other element becomes a new write
                    // mapping.
                    if (elementName == BuiltInConstant.CommitControlElementName)
                    {
                        foreach (LFCAttributeDef attr in element.Attributes)
                        {
                            if (attr.Name == BuiltInConstant.Condition)
                            {
                                _commitControl.Condition = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.FillValue)
                            {
                                _commitControl.CtrlValue = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.Hint)
                            {
                                _commitControl.CtrlName = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.Pattern)
                            {
                                // Enum.Parse throws if the stored pattern name does not match a
                                // PushDataPattern member.
                                _commitControl.CtrlPattern = (Service.PushDataPattern)Enum.Parse(typeof(Service.PushDataPattern), attr.Value);
                            }
                            else if (attr.Name == BuiltInConstant.Javascript)
                            {
                                _commitControl.Javascript = attr.Value;
                                // A Javascript attribute also sets the pattern to Javascript,
                                // overriding a Pattern attribute read before it in the same
                                // element.
                                _commitControl.CtrlPattern = Service.PushDataPattern.Javascript;
                            }
                        }
                        this.CommitMethod = LFCCommitMethod.CommitControl;
                    }
                    else if (elementName == BuiltInConstant.CommitKeyboardElementName)
                    {
                        this.CommitMethod = LFCCommitMethod.SendKeyboardEnter;
                    }
                    else
                    {
                        // Each mapping element adds one row through AddMapping, which also selects
                        // it, so the last mapping read ends up selected.
                        WriteMappingModel model = this.AddMapping();
                        foreach (LFCAttributeDef attr in element.Attributes)
                        {
                            if (attr.Name == BuiltInConstant.Condition)
                            {
                                model.Condition = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.FillValue)
                            {
                                model.CtrlValue = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.Hint)
                            {
                                model.CtrlName = attr.Value;
                            }
                            else if (attr.Name == BuiltInConstant.Pattern)
                            {
                                model.CtrlPattern = (Service.PushDataPattern)Enum.Parse(typeof(Service.PushDataPattern), attr.Value);
                            }
                            else if (attr.Name == BuiltInConstant.Javascript)
                            {
                                model.Javascript = attr.Value;
                                model.CtrlPattern = Service.PushDataPattern.Javascript;
                            }
                        }
                    }
                }
            }
            // The commit choices are rebuilt for the current browser and analyse-mode settings;
            // the commit method read above is kept even if it is not among them.
            _commitMethodList.Clear();
            this.ConstructCommitMethodList();
            return true;
        }

        /// <summary>
        /// Returns whether there is any other contol with this nane.
        /// </summary>
        /// <param name="writeControl"></param>
        /// <returns></returns>
        public bool DoesControlExist(WriteMappingModel writeControl)
        {
            // The mapping passed in is skipped by reference, and names are compared ignoring case,
            // so "Name" and "NAME" count as the same control.
            foreach (WriteMappingModel writeCtrl in _writeMappings)
            {
                if (writeCtrl != writeControl && string.Compare(writeCtrl.CtrlName, writeControl.CtrlName, true) == 0)
                    return true;
            }
            return false;
        }

        #endregion

        #region IDataErrorInfo Members
        public string Error
        {
            // No object-level error is reported; all errors come from the indexer.
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                // The same message is returned for every property name, because the only check is
                // whether the commit method is valid.
                if (this.IsCommitMethodValid)
                {
                    return null;
                }
                return Properties.Resources.STR_COMMITVALIDATION_NOCONTROL;
            }
        }

        #endregion
    }
    /// <summary>
    /// Pairs the text shown in the commit-method list with the commit method it selects.
    /// </summary>
    class CommitMethodViewModel
    {
        public string Description { get; set; }
        public LFCCommitMethod Value { get; set; }
    }
}
