/*
 * Drives the wizard's step models the way its pages do and checks what they produce. The save
 * direction fills models with tokens, windows and mappings, then turns them into step definitions
 * that the flow engine can build work from. The load direction hands saved steps to a model's
 * compatibility check, then initialises the model from them and saves it again. That second save
 * must reproduce the same attributes and elements, in order. Other tests refuse step lists the
 * pages cannot show, check how the action category drives the information source and check the
 * validity flags that keep a page from moving on. The last class checks the web-access repository
 * model against a server shared through WebAccessServerFixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Wizard.Model;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// The wizard's models as its pages drive them: values entered, steps saved, saved steps loaded back. The step
    /// models that are also a page's parent window (IParentWindowProvider returns a WPF Window) do not load under
    /// Mono, so the actions here are the ones built from the others.
    /// </summary>
    public class WizardModelTests : TempFolderTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh ActionModel, shared by
        /// every step model that test builds; RunProcessModel sets its RunProcess flag when it
        /// accepts steps.
        /// </summary>
        private readonly ActionModel action = new ActionModel();

        /// <summary>
        /// Returns null when the step has no attribute of that name.
        /// </summary>
        private static string Attribute(CALDADORStepDef step, string name) => step.Attributes.Find(a => a.Name == name)?.Value;

        private static string Attribute(CALDADORElementDef element, string name) => element.Attributes.Find(a => a.Name == name)?.Value;

        /// <summary>
        /// A token on the read-control step with a click builder type; the condition is optional so
        /// validation can be tried with and without one.
        /// </summary>
        private static TokenBuilderModel Builder(string name, string condition = null) =>
            new TokenBuilderModel(null) { TokenName = name, Condition = condition, Step = CALDADORBuiltInStep.ReadControl, Type = CALDADORTokenBuilderType.Click };

        [Fact]
        public void ReadingControlsThenWritingThemIntoASecondWindowGivesTheStepsTheFlowRuns()
        {
            var read = new ReadControlStepModel(action);
            var source = new SourceApplicationModel { ProcessName = "erp", WindowTitle = "Invoice", IsDesktop = true };
            // Located by a path condition and read through the control's Value property.
            source.TokenBuilders.Add(new TokenBuilderModel(null) { TokenName = "Invoice", Condition = "/Root[1]/Edit[1]", ControlProperty = LFCControlProperty.Value, Step = CALDADORBuiltInStep.ReadControl });
            // Located by a CSS selector instead, reading Text; it is saved as script rather than
            // as a condition.
            source.TokenBuilders.Add(new TokenBuilderModel(null) { TokenName = "Total", CSSSelector = "#total td", ControlProperty = LFCControlProperty.Text, Step = CALDADORBuiltInStep.ReadControl });
            read.SourceApplications.Add(source);

            // Built on the read model, so its write mappings can use the tokens read there.
            var pull = new PullFromExternalSourceStepModel(read);
            TargetApplicationModel target = pull.TargetApplication;
            target.ProcessName = "crm";
            target.URL = "https://crm.example/case";
            target.IsBrowser = true;
            target.WindowAnalyseMode = LFCWindowAnalyseMode.JS;
            target.ManuallySwitch = true;
            target.Instructions = "Open the case";
            // Writes the earlier read token %(Invoice) into the browser control through script.
            target.WriteMappings.Add(new WriteMappingModel(null, null, read, target) { CtrlName = "Case", CtrlValue = "%(Invoice)", Condition = "/Root[1]", CSSSelector = "input[name='case']", CtrlPattern = PushDataPattern.Javascript });
            // A keyboard-enter commit adds a second element to the write step, after the mappings.
            target.CommitMethod = CALDADORCommitMethod.SendKeyboardEnter;

            // Read steps first, then the pull's steps, the order in which the flow runs them.
            CALDADORStepDef[] steps = read.ToLFCStepDef().Concat(pull.ToLFCStepDef()).ToArray();

            // The desktop window gives one read step; the pull's browser target gives a window
            // switch followed by a write.
            Assert.Equal(new[] { "ReadControl", "SwitchWorkingWindow", "WriteControl" }, steps.Select(s => s.Type));
            CALDADORElementDef invoice = steps[0].Elements[0], total = steps[0].Elements[1];
            // Each element is named after its token wrapped in %( ).
            Assert.Equal(new[] { "%(Invoice)", "%(Total)" }, steps[0].Elements.Select(e => e.Name));
            Assert.Equal("/Root[1]/Edit[1]", Attribute(invoice, BuiltInConstant.Condition));
            Assert.Equal("Value", Attribute(invoice, BuiltInConstant.Property));
            // The CSS selector is turned into a document.querySelector call.
            Assert.Contains("document.querySelector('#total td')", Attribute(total, BuiltInConstant.Javascript));
            Assert.Equal("crm", Attribute(steps[1], BuiltInConstant.ProcessName));
            Assert.Equal("https://crm.example/case", Attribute(steps[1], BuiltInConstant.Url));
            // A browser target is saved as PreferWeb "True".
            Assert.Equal("True", Attribute(steps[1], BuiltInConstant.PreferWeb));
            Assert.True(steps[1].ManuallyRun);
            Assert.Equal("Open the case", steps[1].Instruction);
            CALDADORElementDef write = steps[2].Elements[0], enter = steps[2].Elements[1];
            Assert.Equal("%(Invoice)", Attribute(write, BuiltInConstant.FillValue));
            Assert.Equal("Javascript", Attribute(write, BuiltInConstant.Pattern));
            // Single quotes inside the selector are backslash-escaped, because the selector sits
            // in a single-quoted script string.
            Assert.Contains("querySelector('input[name=\\'case\\']')", Attribute(write, BuiltInConstant.Javascript));
            Assert.Equal(BuiltInConstant.CommitKeyboardElementName, enter.Name);
            // The enter element reuses the mapping's condition, so the key goes to that control.
            Assert.Equal("/Root[1]", Attribute(enter, BuiltInConstant.Condition));

            FlowContext context = Test.Context(steps);
            // Every saved step yields at least one piece of work, so the flow can run what the
            // wizard saves.
            Assert.All(steps, s => Assert.NotEmpty(WorkFactory.CreateWork(context, s)));
        }

        [Fact]
        public void ASavedSecondWindowLoadsBackIntoTheWizardAndIsSavedTheSame()
        {
            CALDADORStepDef readFirst = Test.Step(CALDADORBuiltInStep.ReadControl).With("%(Invoice)", "Condition", "/Root[1]/Edit[1]");
            // The Url attribute is a pattern; Program and Arguments describe how the application
            // is launched.
            CALDADORStepDef toCrm = Test.Step(CALDADORBuiltInStep.SwitchWorkingWindow, "ProcessName", "crm", "Url", "https://crm\\.example/.*", "WindowClass", "Chrome_WidgetWin_1",
                "PreferWeb", "True", "Program", "crm.exe", "Arguments", "/case", "TimeOut", "30");
            toCrm.ManuallyRun = true;
            toCrm.Instruction = "Open the case";
            toCrm.LoadedFlowId = "flow-2";
            CALDADORStepDef readSecond = Test.Step(CALDADORBuiltInStep.ReadControl).With("%(Case)", "Condition", "/Root[1]/Edit[2]");

            // The wizard puts the application of the profile's window first, then hands the read steps to the page.
            var read = new ReadControlStepModel(action);
            read.SourceApplications.Add(new SourceApplicationModel { ProcessName = "erp", WindowTitle = "Invoice", IsDesktop = true });
            // Read in the first window, switch, then read in the second; the model accepts the
            // list and adds an application for the second window.
            Assert.True(read.CheckLFCStepCompatibility(new[] { readFirst, toCrm, readSecond }));

            // The application built from the switch step keeps the read step that followed it.
            SourceApplicationModel crm = read.SourceApplications[1];
            Assert.Equal(new[] { readSecond }, crm.AssociatedSteps);
            Assert.Equal(LFCWindowAnalyseMode.JS, crm.WindowAnalyseMode);
            // From this step the test expects script analysis, a browser, an external launch and a
            // manual switch.
            Assert.True(crm.IsBrowser && crm.LaunchExternalApp && crm.ManuallySwitch);

            // One step comes back, and it must match the loaded switch step attribute for
            // attribute, in order.
            CALDADORStepDef saved = Assert.Single(read.ToLFCStepDef());
            Assert.Equal(toCrm.Attributes.Select(a => a.Name + "=" + a.Value), saved.Attributes.Select(a => a.Name + "=" + a.Value));
            Assert.Equal(new object[] { true, "Open the case", "flow-2" }, new object[] { saved.ManuallyRun, saved.Instruction, saved.LoadedFlowId });

            // The window a pull writes to loads the same way.
            var pull = new PullFromExternalSourceStepModel(read);
            CALDADORStepDef write = Test.Step(CALDADORBuiltInStep.WriteControl).With("", "Condition", "/Root[1]", "FillValue", "%(Case)", "Pattern", "Value");
            // A switch followed by a write is the shape a pull's target window accepts.
            Assert.True(pull.CheckLFCStepCompatibility(new[] { toCrm, write }));
            Assert.Equal(new[] { write }, pull.TargetApplication.AssociatedSteps);
            Assert.Equal(toCrm.Attributes.Select(a => a.Name + "=" + a.Value), pull.ToLFCStepDef()[0].Attributes.Select(a => a.Name + "=" + a.Value));

            // A window read by OCR, as the read-control dialog leaves it analysed: its token is saved as a step that
            // loads back into an OCR window.
            var analyst = new WindowAnalyst();
            // An analyst prepared for OCR with no window handle, as the read-control dialog leaves
            // it.
            analyst.Prepare(IntPtr.Zero, null, LFCWindowAnalyseMode.OCR);
            var scan = new SourceApplicationModel { ProcessName = "viewer", WindowTitle = "Scan", IsDesktop = true };
            // Sets the private field by name, so AddTokenBuilder sees an OCR-analysed window;
            // renaming the field breaks this line.
            typeof(ApplicationModel).GetField("_analyst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(scan, analyst);
            TokenBuilderModel amount = scan.AddTokenBuilder();
            amount.TokenName = "Amount";
            // The token reads a region, given as top, right, bottom and left in pixels, instead of
            // a control.
            amount.RegionRect = "{t=2px : r=8px : b=30px : l=0px}";
            read.SourceApplications.Add(scan);
            var reloaded = new ReadControlStepModel(action);
            // Everything the read model saves, including the OCR token, must be accepted by a
            // fresh model.
            Assert.True(reloaded.CheckLFCStepCompatibility(read.ToLFCStepDef()));
            Assert.Equal(LFCWindowAnalyseMode.OCR, reloaded.SourceApplications.Last().WindowAnalyseMode);
        }

        [Fact]
        public void ABusinessProcessAfterASearchLoadsBackIntoTheWizardAndIsSavedTheSame()
        {
            // The store gives a Windows user admin rights and defines process 7, so the process
            // name can be resolved.
            Test.SeedStore(Path.Combine(Dir, "store"), data =>
            {
                data.Users.Add(Test.WindowsUser(FeatureRights.LFAdmin));
                data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 7, Name = "Approve" });
            });
            // A search step naming the process, plus one parameter element whose value uses the
            // %(Who) token.
            CALDADORStepDef saved = Test.Connected(CALDADORBuiltInStep.StartBusinessProcessOnSearch, "LFQuery", "{LF:Name=\"Order 1?\"}", "BusinessProcessName", "Approve")
                .With("WFParameterMapping", "WFParameterName", "Reason", "WFParameterIsMultiValue", "False", "WFParameterValue", "check %(Who)");

            // As the run-process page loads: the model takes the saved step, then initialises itself from it.
            var read = new ReadControlStepModel(action);
            var runProcess = new RunProcessModel(read, new NetworkRepositoryModel(true, true, true), action, true);
            // Accepting the step sets RunProcess on the shared action, as the next assertion
            // shows.
            Assert.True(runProcess.CheckCALDADORStepCompatibilityInternal(new[] { saved }));
            Assert.True(action.RunProcess);
            // Initialisation resolves "Approve" against the store and selects that workflow.
            Assert.True(InitializeFromStepHandler.Initialize(runProcess));
            Assert.Equal(CALDADORFollowedAction.StartBusinessProcess, runProcess.ProcessOption);
            Assert.Equal("Approve", runProcess.BusinessProcess.SelectedWorkflow.Name);

            CALDADORStepDef search = Test.Connected(CALDADORBuiltInStep.StartBusinessProcessOnSearch, "LFQuery", "{LF:Name=\"Order 1?\"}");
            // Saving is given the search step without the process and must give back the loaded
            // step unchanged, parameter element included.
            CALDADORStepDef step = Assert.Single(runProcess.ToCALDADORStepDef(new[] { search }));
            Assert.Equal(saved.Attributes.Select(a => a.Name + "=" + a.Value), step.Attributes.Select(a => a.Name + "=" + a.Value));
            Assert.Equal(saved.Elements[0].Attributes.Select(a => a.Name + "=" + a.Value), step.Elements[0].Attributes.Select(a => a.Name + "=" + a.Value));
        }

        [Fact]
        public void AWorkflowAfterAnActionLoadsBackAndKeepsItsChoiceWhenTheServerListsItsWorkflows()
        {
            Test.SeedStore(Path.Combine(Dir, "store"), data =>
            {
                data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 7, Name = "Approve" });
                // A second process the workflow list is expected to leave out.
                data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 8, Name = "Retired", Flags = 2 });
            });
            CALDADORStepDef open = Test.Step(CALDADORBuiltInStep.OpenLFClient, "LFQuery", "x");
            // The name is lower-case while the store has "Approve"; the multi-value parameter
            // carries two values.
            CALDADORStepDef workflow = Test.Step(CALDADORBuiltInStep.StartWorkflowAfterOtherAction, "WorkflowUrl", "http://127.0.0.1/workflow", "WorkflowName", "approve", "StartingEntryOrigin", "0")
                .With("WFParameterMapping", "WFParameterName", "Tags", "WFParameterIsMultiValue", "True", "WFParameterValue", "a", "WFParameterValue", "%(Tag)");

            var runProcess = new RunProcessModel(new ReadControlStepModel(action), null, action);
            Assert.True(runProcess.CheckCALDADORStepCompatibilityInternal(new[] { open, workflow }));
            Assert.True(InitializeFromStepHandler.Initialize(runProcess));
            Assert.Equal(CALDADORFollowedAction.StartWorkflow, runProcess.ProcessOption);

            // The open step passed in comes back first, followed by the workflow step.
            CALDADORStepDef[] saved = runProcess.ToCALDADORStepDef(new[] { open });
            Assert.Equal(2, saved.Length);
            Assert.Equal(workflow.Attributes.Select(a => a.Name + "=" + a.Value), saved[1].Attributes.Select(a => a.Name + "=" + a.Value));
            // Only the values are compared here, the names being checked by the flattened list
            // further down.
            Assert.Equal(workflow.Elements[0].Attributes.Select(a => a.Value), saved[1].Elements[0].Attributes.Select(a => a.Value));

            // The page edits a multi-value parameter one value a line, and a new row of the grid adds a parameter.
            WfParameterMappingModel tags = runProcess.Workflow.ParameterMappings[0];
            // For editing, the values of a multi-value parameter are joined with the platform
            // newline.
            Assert.Equal("a" + Environment.NewLine + "%(Tag)", tags.ParaValueText);
            // Explicit CRLF separators split back into three values: "a", "%(Tag)" and "b".
            tags.ParaValueText = "a\r\n%(Tag)\r\nb";
            // A single-value parameter added as a new grid row is saved with IsMultiValue "False".
            runProcess.Workflow.ParameterMappings.Add(new WfParameterMappingModel { ParaName = "Due", ParaValueText = "%(Date)" });
            saved = runProcess.ToCALDADORStepDef(new[] { open });
            // Each element flattens to name, multi-value flag and then its values, in order.
            Assert.Equal(new[] { "Tags", "True", "a", "%(Tag)", "b", "Due", "False", "%(Date)" }, saved[1].Elements.SelectMany(e => e.Attributes).Select(a => a.Value));
            var reloaded = new RunProcessModel(new ReadControlStepModel(action), null, action);
            Assert.True(reloaded.CheckCALDADORStepCompatibilityInternal(saved));
            Assert.True(InitializeFromStepHandler.Initialize(reloaded));
            // A model loaded from the edited steps saves the same values again.
            Assert.Equal(saved[1].Elements.SelectMany(e => e.Attributes).Select(a => a.Value),
                reloaded.ToCALDADORStepDef(new[] { open })[1].Elements.SelectMany(e => e.Attributes).Select(a => a.Value));

            // Loading from the server lists only Approve, and the selection is replaced by that
            // listed instance despite the different case.
            runProcess.Workflow.LoadWorkflows();
            Assert.Equal(new[] { "Approve" }, runProcess.Workflow.AllWorkflows.Select(w => w.Name));
            Assert.Same(runProcess.Workflow.AllWorkflows[0], runProcess.Workflow.SelectedWorkflow);
        }

        [Fact]
        public void StepListsTheWizardCannotShowAreRefused()
        {
            var read = new ReadControlStepModel(action);
            // A read followed by opening the client is not a shape this page can show.
            Assert.False(read.CheckLFCStepCompatibility(new[] { Test.Step(CALDADORBuiltInStep.ReadControl), Test.Step(CALDADORBuiltInStep.OpenLFClient) }));

            var pull = new PullFromExternalSourceStepModel(read);
            // A pull refuses a switch followed by a read.
            Assert.False(pull.CheckLFCStepCompatibility(new[] { Test.Step(CALDADORBuiltInStep.SwitchWorkingWindow), Test.Step(CALDADORBuiltInStep.ReadControl) }));

            var wl = new OpenWLStepModel(read);
            Assert.False(wl.CheckLFCStepCompatibility(new[] { Test.Step(CALDADORBuiltInStep.OpenWAUrl) }));
            // Only one WL address step is accepted, and a WA address step is not.
            Assert.False(wl.CheckLFCStepCompatibility(new[] { Test.Step(CALDADORBuiltInStep.OpenWLUrl), Test.Step(CALDADORBuiltInStep.OpenWLUrl) }));

            var runProcess = new RunProcessModel(read, null, action);
            // An empty list is refused.
            Assert.False(runProcess.CheckCALDADORStepCompatibilityInternal(new CALDADORStepDef[0]));
            Assert.False(runProcess.CheckCALDADORStepCompatibilityInternal(new[] { Test.Step(CALDADORBuiltInStep.OpenLFClient), Test.Step(CALDADORBuiltInStep.ReadControl) }));
            // Because every list was refused, the shared action never had RunProcess set.
            Assert.False(action.RunProcess);
        }

        [Fact]
        public void OnlyAPullTakesItsValuesFromTheClient()
        {
            action.ActionCategory = LFCActionCategory.Pull;
            // The client option is offered for a pull, and choosing it makes the action a pull
            // from the client.
            Assert.True(action.ShowGetInfoFromLFClient);
            action.InformationSource = InfoSource.LFClient;
            Assert.Equal(LFCActionType.PullFromClient, action.ActionType);

            // Another action maps no client source (it would be saved as a window to wait for): it reads another application.
            action.ActionCategory = LFCActionCategory.Search;
            Assert.False(action.ShowGetInfoFromLFClient);
            // Changing to another category hides the option and sets the source back to another
            // application.
            Assert.Equal(InfoSource.OtherApp, action.InformationSource);
        }

        [Fact]
        public void PagesCannotMoveOnWhileARequiredValueIsMissing()
        {
            // Read-control page: every token needs a name and a control.
            var source = new SourceApplicationModel();
            // An empty token name makes the page invalid even with a control given.
            TokenBuilderModel token = Builder("", "/Root[1]");
            source.TokenBuilders.Add(token);
            Assert.False(source.IsValid);
            token.TokenName = "Invoice";
            // With neither a condition nor a region the token has no control to read.
            token.Condition = null;
            Assert.False(source.IsValid);
            // A region alone is enough to make the token valid.
            token.RegionRect = "{t=2px : r=8px : b=30px : l=0px}";
            Assert.True(source.IsValid);

            // Write-control page: two controls of one window cannot share a name, whatever its case.
            var target = new TargetApplicationModel(new ReadControlStepModel(action));
            var first = new WriteMappingModel(null, null, null, target) { CtrlName = "Case", Condition = "/Root[1]/Edit[1]" };
            // Differs from the first only in case, so the mappings conflict.
            var second = new WriteMappingModel(null, null, null, target) { CtrlName = "CASE", Condition = "/Root[1]/Edit[2]" };
            target.WriteMappings.Add(first);
            target.WriteMappings.Add(second);
            Assert.False(target.IsMappingValid);
            second.CtrlName = "Customer";
            Assert.True(target.IsMappingValid);
            target.CommitMethod = CALDADORCommitMethod.CommitControl;
            // With the mappings valid, the test still expects committing through a control to be
            // refused here.
            Assert.False(target.IsCommitMethodValid);

            // Scanning and metadata pages: the document needs a name, and each value its field.
            var scanning = new ScanningModel(new NetworkRepositoryModel(true, false, false), null, ScanFlags.ScanToLF);
            // A new scanning model has no document name, so it is invalid.
            Assert.False(scanning.IsValid);
            scanning.DocumentName = "Scan %(Date)";
            Assert.True(scanning.IsValid);
            // The added mapping is selected and has no field yet, so the metadata is invalid until
            // a field key is set.
            scanning.AddFieldMapping();
            Assert.False(scanning.IsMetadataValid);
            scanning.SelectedFieldMapping.FieldKey = "Customer";
            Assert.True(scanning.IsMetadataValid);
        }
    }

    /// <summary>The wizard's web-access repository model against the web-access server stand-in.</summary>
    public class WizardWebAccessTests : IClassFixture<WebAccessServerFixture>
    {
        private readonly WebAccessServerFixture wa;

        public WizardWebAccessTests(WebAccessServerFixture wa)
        {
            this.wa = wa;
            // Static, so any store the models load comes from the fixture's folder.
            RepositoryStore.Folder = wa.Dir;
        }

        [Fact]
        public void TheWebAccessRepositorySignsInForTheTemplatesAndItsUrlsAreTheOnesTheStepsUse()
        {
            var password = new SecureString();
            foreach (char c in "secret")
                password.AppendChar(c);
            // Only the host and port of the fixture address are given; the service address is
            // rebuilt from them and must equal the fixture URL.
            var repository = new WARepositoryModel(WARepositoryFlags.AllowWebAccessAPIOnly, null, null)
            {
                Server = new Uri(wa.Url).Authority, Repository = "Repo", UserName = "anna", Password = password,
            };
            Assert.Equal(wa.Url, repository.GetWAConnectorIntegrationService());

            // Assign-template page: a value entered for a field moves to the template's fields when the template is chosen.
            var fields = new FieldAssigningModel(null, repository, false);
            // Entered before any template is loaded, and in lower case.
            fields.SelectedIndividualFields.Add(new LFFieldValueMappingModel { FieldName = "amount", FieldValue = "%(Total)" });
            // Signs in with the model's credentials and fetches the templates from the server.
            fields.LoadRepository();
            Assert.Equal(new[] { "Contract", "Invoice" }, fields.AllTemplates.Select(t => t.ValueName).OrderBy(n => n));
            fields.AssignTemplateValueMode = AssignTemplateMode.AssignNewTemplate;
            // Choosing Invoice moves the "amount" value onto the template's Amount field and
            // clears the individual list.
            fields.TemplateName = "Invoice";
            Assert.Equal(new[] { "Customer", "Amount" }, fields.SelectedTemplateFields.Select(f => f.FieldName));
            Assert.Equal("%(Total)", fields.SelectedTemplateFields[1].FieldValue);
            Assert.Empty(fields.SelectedIndividualFields);

            // The scanning page's address takes the step's document settings in place of {0}.
            var scanning = new OpenWAScanning(Test.Step(CALDADORBuiltInStep.OpenWAScanning, "Url", repository.GetWAScanningUrl(), "LFDocumentName", "Scan {1}"));
            string page = scanning.ProduceWebScanningUrl(Test.Context());
            // The scan page sits beside app_services, and the repository and quoted document name
            // go in as query parameters.
            Assert.StartsWith(wa.Url.Replace("/app_services/ConnectorIntegrationService.asmx", "") + "/scan.aspx?repo=Repo&custom=name:'Scan {1}'", page);
            // A '#', '&' or '%' in the name is escaped, so it neither ends the address nor starts another parameter.
            scanning = new OpenWAScanning(Test.Step(CALDADORBuiltInStep.OpenWAScanning, "Url", repository.GetWAScanningUrl(), "LFDocumentName", "No #7 & 5%"));
            // Percent-encoding turns "#" into %23, "&" into %26 and "%" into %25, while the spaces
            // are left as they are.
            Assert.Contains("&custom=name:'No %237 %26 5%25'", scanning.ProduceWebScanningUrl(Test.Context()));
        }
    }
}
