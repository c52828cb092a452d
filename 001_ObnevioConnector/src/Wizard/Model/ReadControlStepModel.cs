/*
 * Edits the read-control part of a flow: a series of source applications, each with the
 * read-control and OCR-region steps that run against it, and supplies the tokens those steps
 * expose. CheckLFCStepCompatibilityInternal splits a loaded step array at each SwitchWorkingWindow
 * step, giving the steps before the first switch to the ActionModel's StartApplication and
 * building a new SourceApplicationModel for each switch. ToLFCStepDefInternal walks
 * _sourceApplications the other way, writing a switch step before every application but the first.
 * The token methods gather control tokens from every application's token builders and add Window
 * and System token groups.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obnevio.Connector.Wizard.Model
{
    internal class ReadControlStepModel : StepModelBase, ITokenProvider
    {
        /// <summary>
        /// Only TimeOut is carried over from a loaded switch step as a customized attribute; the
        /// match ignores case.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>() { BuiltInConstant.TimeOut };
        /// <summary>
        /// Static readonly fixes only the reference; the object's settable properties are shared by
        /// every user of this field.
        /// </summary>
        public static readonly SourceApplicationModel CommandApplicationModel = new SourceApplicationModel
        {
            ProcessName = "COMMAND",
            WindowTitle = @"\^\*",
            WindowClass = "",
            IsBrowser = false,
            IsDesktop = false,
            IsLoadFromCommand = true,
        };
        public static readonly SourceApplicationModel LfClientApplicationModel = new SourceApplicationModel
        {
            ProcessName = "LF",
            WindowTitle = "",
            WindowClass = "LFDesktop|LFDocFrame",
            IsBrowser = false,
            IsDesktop = false,
            IsLoadFromCommand = true,
        };
        private List<WizardStep> _steps;
        /// <summary>
        /// Also supplies StartApplication, InformationSource and IsLFSRelatedAction, which the
        /// methods below read.
        /// </summary>
        private ActionModel _appOptionProvider;
        /// <summary>
        /// Holds the applications in flow order; ToLFCStepDefInternal and the window tokens depend
        /// on this order.
        /// </summary>
        private ObservableCollection<SourceApplicationModel> _sourceApplications;

        public ReadControlStepModel(ActionModel appOptionProvider)
        {
            _sourceApplications = new ObservableCollection<SourceApplicationModel>();
            _appOptionProvider = appOptionProvider;
        }

        public ObservableCollection<SourceApplicationModel> SourceApplications
        {
            get
            {
                return _sourceApplications;
            }
        }

        /// <summary>
        /// Built once; the single page is given this instance itself.
        /// </summary>
        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>
                {
                    new WizardStep(new LFCWizardReadCtrlPageViewModel(this), typeof(LFCWizardReadCtrlPageView))
                };
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // model is the application currently receiving steps; it starts as StartApplication,
            // which is not added to _sourceApplications here.
            SourceApplicationModel model = _appOptionProvider.StartApplication;
            // Collects steps for the current application until the next switch step or the end of
            // the array.
            List<LFCStepDef> assocatedSteps = new List<LFCStepDef>();
            foreach (LFCStepDef step in steps)
            {
                LFCBuiltInStep builtInStep = BuiltInConstant.Convert(step.Type);
                if (builtInStep == LFCBuiltInStep.ReadControl)
                {
                    assocatedSteps.Add(step);
                }
                else if (builtInStep == LFCBuiltInStep.OcrRegion)
                {
                    // Any OCR-region step marks the current application for OCR analysis.
                    model.WindowAnalyseMode = LFCWindowAnalyseMode.OCR;
                    assocatedSteps.Add(step);
                }
                else if (builtInStep == LFCBuiltInStep.SwitchWorkingWindow)
                {
                    // Closes off the previous application: [ReadControl A, OcrRegion B,
                    // SwitchWorkingWindow S, ReadControl C] gives StartApplication [A, B] here and
                    // the new model [C] in the assignment after the loop.
                    model.AssociatedSteps = assocatedSteps.ToArray();
                    assocatedSteps.Clear();

                    model = new SourceApplicationModel();
                    _sourceApplications.Add(model);
                    model.ManuallySwitch = step.ManuallyRun;
                    model.Instructions = step.Instruction;
                    // Loaded criteria are treated as Specific, so ToLFCStepDefInternal writes URL
                    // and title back unchanged.
                    model.AppCriteriaType = CriteriaType.Specific;
                    model.FlowId = step.LoadedFlowId;
                    // Known names are compared case-sensitively; any other name falls to the
                    // customized check, which ignores case.
                    foreach (LFCAttributeDef attr in step.Attributes)
                    {
                        if (attr.Name == BuiltInConstant.ProcessName)
                        {
                            model.ProcessName = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.Url)
                        {
                            // Url and WindowTitle each set both browser/desktop flags, so when
                            // both appear the later attribute decides them.
                            model.URL = attr.Value;
                            model.IsBrowser = true;
                            model.IsDesktop = false;
                        }
                        else if (attr.Name == BuiltInConstant.WindowTitle)
                        {
                            model.WindowTitle = attr.Value;
                            model.IsBrowser = false;
                            model.IsDesktop = true;
                        }
                        else if (attr.Name == BuiltInConstant.WindowClass)
                        {
                            model.WindowClass = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.PreferWeb)
                        {
                            // Convert.ToBoolean accepts "True"/"False" in any case and throws
                            // FormatException on other text; true selects JS analysis, false UIA.
                            model.WindowAnalyseMode = Convert.ToBoolean(attr.Value) ? LFCWindowAnalyseMode.JS : LFCWindowAnalyseMode.UIA;
                        }
                        else if (attr.Name == BuiltInConstant.Program)
                        {
                            model.AppPath = attr.Value;
                        }
                        else if (attr.Name == BuiltInConstant.Arguments)
                        {
                            model.Arguments = attr.Value;
                        }
                        else
                        {
                            if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                model.CustomizedAttributes.Add(attr);
                            }
                        }
                    }

                    // A non-empty program path alone turns on LaunchExternalApp, which makes
                    // ToLFCStepDefInternal write Program and Arguments back.
                    if (!string.IsNullOrEmpty(model.AppPath))
                    {
                        model.LaunchExternalApp = true;
                    }
                    if (step.OcrParameters != null)
                    {
                        model.SetOcrParameter(step.OcrParameters);
                    }

                    // Called after all attributes are applied, so it receives the final
                    // identification values.
                    model.SetOldApplication(model.ProcessName, model.WindowTitle, model.WindowClass, model.URL, model.IsBrowser, model.IsDesktop);
                }
                else
                {
                    // Any other step type makes the array incompatible.
                    return false;
                }
            }
            // Assigns the steps collected after the last switch, or every step when there was no
            // switch.
            model.AssociatedSteps = assocatedSteps.ToArray();
            return true;
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            List<LFCStepDef> steps = new List<LFCStepDef>();
            // Any other information source yields an empty array.
            if (_appOptionProvider.InformationSource == InfoSource.OtherApp)
            {
                // False only for the first application, which gets no SwitchWorkingWindow step;
                // applications [P, Q] produce P's steps, then a switch step for Q, then Q's steps.
                bool lastState = false;
                foreach (SourceApplicationModel application in _sourceApplications)
                {
                    LFCStepDef[] assocatedSteps = application.ToLFCStepDefInternal();
                    if (lastState)
                    {
                        LFCStepDef step = new LFCStepDef() { Type = BuiltInConstant.Convert(LFCBuiltInStep.SwitchWorkingWindow) };
                        step.WorkingWindow = application.AppWindowHandle;
                        step.ManuallyRun = application.ManuallySwitch;
                        step.Instruction = application.Instructions;
                        step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.ProcessName, Value = application.ProcessName });
                        step.LoadedFlowId = application.FlowId;
                        if (application.IsBrowser)
                        {
                            // With Whole criteria the stored URL goes through
                            // RegularExpressionUtil.RegURL; otherwise it is written as is.
                            // IsBrowser decides whether Url or WindowTitle is written.
                            string url = application.AppCriteriaType == CriteriaType.Whole ? RegularExpressionUtil.RegURL(application.URL) : application.URL;
                            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Url, Value = url });
                        }
                        else
                        {
                            string title = application.AppCriteriaType == CriteriaType.Whole ? RegularExpressionUtil.RegTitle(application.WindowTitle) : application.WindowTitle;
                            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowTitle, Value = title });
                        }
                        step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowClass, Value = application.WindowClass });
                        // Only JS mode saves "True"; OCR and UIA both save "False", and OCR is
                        // restored on load from the application's OcrRegion steps.
                        step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.PreferWeb, Value = Convert.ToString(application.WindowAnalyseMode == LFCWindowAnalyseMode.JS) });
                        if (application.LaunchExternalApp)
                        {
                            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Program, Value = application.AppPath });
                            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Arguments, Value = application.Arguments });
                        }

                        // Customized attributes replace any generated attribute of the same name,
                        // compared ignoring case.
                        foreach (var attr in application.CustomizedAttributes)
                        {
                            step.Attributes.RemoveAll(a => string.Equals(attr.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                            step.Attributes.Add(attr);
                        }

                        if (application.WindowAnalyseMode == LFCWindowAnalyseMode.OCR)
                        {
                            step.OcrParameters = application.GetOcrParameter(true);
                        }
                        steps.Add(step);
                    }
                    else
                    {
                        lastState = true;
                    }

                    // The application's own steps follow its switch step, or stand alone for the
                    // first application.
                    steps.AddRange(assocatedSteps);
                }
            }
            return steps.ToArray();
        }
        public override void Close()
        {
            base.Close();
            foreach (SourceApplicationModel app in _sourceApplications)
            {
                app.Dispose();
            }
        }

        public override void Reset()
        {
            base.Reset();
            foreach (SourceApplicationModel app in _sourceApplications)
            {
                app.Reset();
            }
        }

        public ActionModel AppOptionProvider
        {
            get
            {
                return _appOptionProvider;
            }
        }

        /// <summary>
        /// When every application loads from a command, or there are none, returns only the header
        /// item, a null entry and the System group; otherwise sorted control tokens, then the
        /// Window and System groups, with the same header and null entry in front.
        /// </summary>
        public ICollection<LFCTokenItem> GetTokens()
        {
            // Starts true so an empty collection counts as command-only.
            bool isCommandMessage = true;
            foreach (SourceApplicationModel app in _sourceApplications)
            {
                isCommandMessage = isCommandMessage && app.IsLoadFromCommand;
            }
            if (isCommandMessage)
            {
                List<LFCTokenItem> tokens = new List<LFCTokenItem>();
                tokens.AddRange(GetSystemTokens().ToList());
                tokens.Insert(0, new LFCTokenItem(Properties.Resources.Str_Menu_TokenDialog, (string)null, true));
                tokens.Insert(1, null);
                return tokens;
            }

            //get control tokens
            List<LFCTokenItem> rst = new List<LFCTokenItem>();
            foreach (TokenBuilderModel builder in GetTokenBuilders())
            {
                string value = string.Empty;
                // The sample value is that of the builder's ControlProperty entry, or an empty
                // string when no entry matches.
                foreach (var kv in builder.TokenContents)
                {
                    if (kv.Property == builder.ControlProperty)
                    {
                        value = kv.SampleValue;
                        break;
                    }
                }
                List<object> sampleValues = new List<object>();
                bool isExists = false;
                foreach (LFCTokenItem item in rst)
                {
                    // Names differing only in case merge into one item: builders "Name" with "A"
                    // and "name" with "B" give one item whose sample value is the list {"A", "B"};
                    // a third match appends to that same list.
                    if (string.Compare(item.DisplayName, builder.TokenName, true) == 0)
                    {
                        isExists = true;
                        sampleValues = item.TokenSampleValue as List<object>;
                        if (sampleValues == null)
                        {
                            sampleValues = new List<object>() { item.TokenSampleValue };
                        }
                        sampleValues.Add(value);
                        item.TokenSampleValue = sampleValues;
                        break;
                    }
                }
                if (!isExists)
                {
                    rst.Add(new LFCTokenItem(builder.TokenName, builder.TokenName, value));
                }
            }
            // Sorted before the groups are added, so only control tokens are ordered by display
            // name.
            rst = rst.OrderBy(x => x.DisplayName).ToList();

            //add window and system tokens
            rst.AddRange(GetWindowTokens().ToList());
            rst.AddRange(GetSystemTokens().ToList());

            //add default instruction
            rst.Insert(0, new LFCTokenItem(Properties.Resources.Str_Menu_TokenDialog, (string)null, true));
            rst.Insert(1, null);

            return rst;
        }

        /// <summary>
        /// Wraps the global tokens in one System parent item, using the set with LFS tokens when
        /// the action is LFS-related.
        /// </summary>
        public ICollection<LFCTokenItem> GetSystemTokens()
        {
            List<LFCTokenItem> windowTokens = new List<LFCTokenItem>();
            LFCTokenItem systemToken = new LFCTokenItem(Properties.Resources.LFCToken_System_DisplayName, null);
            List<LFCTokenItem> systemChildren = new List<LFCTokenItem>();
            if (_appOptionProvider.IsLFSRelatedAction)
            {
                systemChildren.AddRange(LFCTokenItem.GetGloablTokensWithLFSTokens());
            }
            else
            {
                systemChildren.AddRange(LFCTokenItem.GetGlobalTokens());
            }
            systemToken.Children = systemChildren;
            windowTokens.Add(systemToken);

            return windowTokens;
        }

        /// <summary>
        /// Flat counterpart of GetTokens: no header, no null entry, no sorting, and the Window
        /// group's children are added without their parent. Global tokens come from GetGlobalTokens
        /// in both branches, whatever IsLFSRelatedAction is.
        /// </summary>
        public ICollection<LFCTokenItem> GetLeafTokens()
        {
            bool isCommandMessage = true;
            foreach (SourceApplicationModel app in _sourceApplications)
            {
                isCommandMessage = isCommandMessage && app.IsLoadFromCommand;
            }
            if (isCommandMessage)
            {
                List<LFCTokenItem> tokens = new List<LFCTokenItem>();
                tokens.AddRange(LFCTokenItem.GetGlobalTokens());
                return tokens;
            }

            //get control tokens
            List<LFCTokenItem> rst = new List<LFCTokenItem>();
            foreach (TokenBuilderModel builder in GetTokenBuilders())
            {
                string value = string.Empty;
                foreach (var kv in builder.TokenContents)
                {
                    if (kv.Property == builder.ControlProperty)
                    {
                        value = kv.SampleValue;
                        break;
                    }
                }
                List<object> sampleValues = new List<object>();
                bool isExists = false;
                foreach (LFCTokenItem item in rst)
                {
                    if (string.Compare(item.DisplayName, builder.TokenName, true) == 0)
                    {
                        isExists = true;
                        sampleValues = item.TokenSampleValue as List<object>;
                        if (sampleValues == null)
                        {
                            sampleValues = new List<object>() { item.TokenSampleValue };
                        }
                        sampleValues.Add(value);
                        item.TokenSampleValue = sampleValues;
                        break;
                    }
                }
                if (!isExists)
                {
                    rst.Add(new LFCTokenItem(builder.TokenName, builder.TokenName, value));
                }
            }

            //add window and system tokens
            foreach (LFCTokenItem token in GetWindowTokens())
            {
                rst.AddRange(token.Children);
            }
            rst.AddRange(LFCTokenItem.GetGlobalTokens());

            return rst;
        }

        /// <summary>
        /// Title and URL sample values are positional, one per application in collection order; a
        /// missing value becomes an empty string, so both lists have the same length as
        /// _sourceApplications.
        /// </summary>
        private ICollection<LFCTokenItem> GetWindowTokens()
        {
            List<LFCTokenItem> windowChildren = new List<LFCTokenItem>();
            List<object> titleSampleValues = new List<object>();
            List<object> urlSampleValues = new List<object>();
            foreach(SourceApplicationModel app in _sourceApplications)
            {
                object sampleTitle;
                if (!app.TryGetTokenValue(LoadWindowTokens.WindowTitleTokenName, out sampleTitle))
                {
                    sampleTitle = "";
                }
                object sampleUrl;
                if (!app.TryGetTokenValue(LoadWindowTokens.WindowUrlTokenName, out sampleUrl))
                {
                    sampleUrl = "";
                }
                titleSampleValues.Add(sampleTitle);
                urlSampleValues.Add(sampleUrl);
            }
            LFCTokenItem token = new LFCTokenItem(Properties.Resources.LFCWindowToken_Title_DisplayName, LoadWindowTokens.WindowTitleTokenName, titleSampleValues);
            windowChildren.Add(token);
            LFCTokenItem token2 = new LFCTokenItem(Properties.Resources.LFCWindowToken_Url_DisplayName, LoadWindowTokens.WindowUrlTokenName, urlSampleValues);
            windowChildren.Add(token2);

            List<LFCTokenItem> windowTokens = new List<LFCTokenItem>();
            LFCTokenItem windowToken = new LFCTokenItem(Properties.Resources.LFCToken_Window_DisplayName, null);
            windowToken.Children = windowChildren;
            windowTokens.Add(windowToken);
            return windowTokens;
        }

        /// <summary>
        /// Concatenates builders in application order, so same-named tokens from different
        /// applications reach the merge in GetTokens and GetLeafTokens.
        /// </summary>
        private List<TokenBuilderModel> GetTokenBuilders()
        {
            List<TokenBuilderModel> builders = new List<TokenBuilderModel>();
            foreach (SourceApplicationModel app in _sourceApplications)
            {
                builders.AddRange(app.TokenBuilders);
            }
            return builders;
        }

        public bool HasOnlyOneApplication
        {
            get
            {
                // Also true when the collection is empty.
                return _sourceApplications.Count <= 1;
            }
        }
    }
}
