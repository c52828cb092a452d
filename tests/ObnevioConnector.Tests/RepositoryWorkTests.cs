using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using System.Threading;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// Answers the dialogs a flow opens (sign-in prompt with the given user, Yes/OK otherwise)
    /// and keeps their texts: a message box's text, the lines of a report window.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Thread _thread;
        private volatile bool _stop;
        public readonly List<string> Texts = new List<string>();

        public DialogAnswerer(string user = null, string password = null)
        {
            _thread = new Thread(() =>
            {
                var seen = new HashSet<Form>();
                while (!_stop)
                {
                    Thread.Sleep(100);
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Modal)
                        {
                            lock (Texts)
                                Texts.AddRange(Controls(form).OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()).Select(i => i.ToString()).Where(t => !Texts.Contains(t)));
                            continue;
                        }
                        if (!seen.Add(form))
                            continue;
                        System.Reflection.FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        lock (Texts)
                            Texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                        form.BeginInvoke((Action)(() =>
                        {
                            var boxes = Controls(form).OfType<TextBox>().ToList();
                            if (boxes.Count == 2)
                            {
                                boxes[0].Text = user;
                                boxes[1].Text = password;
                            }
                            form.DialogResult = Controls(form).OfType<Button>().Any(b => b.DialogResult == DialogResult.Yes) || message != null ? DialogResult.Yes : DialogResult.OK;
                        }));
                    }
                }
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        private static IEnumerable<System.Windows.Forms.Control> Controls(System.Windows.Forms.Control parent) =>
            parent.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        public void Dispose()
        {
            _stop = true;
            _thread.Join();
        }
    }

    /// <summary>
    /// The repository works run in flows against the repository and desktop-client stand-ins, over
    /// a store in a temp folder. The Windows account signs in by itself (WindowsAuth).
    /// </summary>
    [Collection("RepositoryStore")]
    public class RepositoryWorkTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "h6-" + Guid.NewGuid().ToString("N"));

        static RepositoryWorkTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "h6-registry"));
        }

        public RepositoryWorkTests()
        {
            Directory.CreateDirectory(_dir);
            RepositoryStore.Folder = Path.Combine(_dir, "store");
            StoreData data = StoreData.CreateDefault();
            data.Name = "Repo";
            data.Users.Add(new StoreUser { Name = Environment.UserName, Rights = FeatureRights.CreateEntries | FeatureRights.RWAClientCompatibility | FeatureRights.LFAdmin });
            data.Fields.Add(new FieldInfo { Name = "Customer" });
            data.Fields.Add(new FieldInfo { Name = "Amount", FieldType = FieldType.Number });
            data.Templates.Add(new TemplateInfo { Name = "Invoice", Members = { new TemplateField { Name = "Customer" }, new TemplateField { Name = "Amount" } } });
            data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 7, Name = "Approve" });
            data.Entries.Add(new StoreEntry { Id = 2, Parent = 1, Name = "In", Type = EntryType.Folder });
            data.Entries.Add(new StoreEntry { Id = 3, Parent = 2, Name = "a", Type = EntryType.Folder });
            data.Entries.Add(new StoreEntry { Id = 4, Parent = 1, Name = "Order 17", Type = EntryType.Document, Values = { new StoreValue { Name = "Customer", Values = { "Acme" } } } });
            data.Entries.Add(new StoreEntry { Id = 5, Parent = 1, Name = "Order 18", Type = EntryType.Document, Values = { new StoreValue { Name = "Customer", Values = { "Bolt" } } } });
            data.NextId = 6;
            RepositoryStore.Save(data);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        internal static CALDADORStepDef Step(CALDADORBuiltInStep type, params string[] attributes)
        {
            var step = new CALDADORStepDef { Type = type.ToString() };
            for (int i = 0; i < attributes.Length; i += 2)
                step.Attributes.Add(new CALDADORAttributeDef { Name = attributes[i], Value = attributes[i + 1] });
            return step;
        }

        private static CALDADORStepDef WithElement(CALDADORStepDef step, string name, params string[] attributes)
        {
            var element = new CALDADORElementDef { Name = name };
            for (int i = 0; i < attributes.Length; i += 2)
                element.Attributes.Add(new CALDADORAttributeDef { Name = attributes[i], Value = attributes[i + 1] });
            step.Elements.Add(element);
            return step;
        }

        private static CALDADORStepDef Connected(CALDADORBuiltInStep type, params string[] attributes) =>
            Step(type, new[] { "LFServer", "localhost", "LFRepository", "Repo", "WindowsAuth", "True" }.Concat(attributes).ToArray());

        /// <summary>Runs the flow as MonitorService.CreateFlow does, without a UI dispatcher.</summary>
        internal static FlowContext Run(params CALDADORStepDef[] steps) =>
            Run(new FlowContext(new CALDADORFlowDef { Id = "flow-h6", Name = "Repository", Steps = new List<CALDADORStepDef>(steps) }, null));

        internal static FlowContext Run(FlowContext context)
        {
            new Flow().Execute(context);
            for (int i = 0; i < 300 && !context.IsComplete; i++)
                Thread.Sleep(100);
            Assert.True(context.IsComplete);
            return context;
        }

        private static StoreEntry Find(string path) => RepositoryStore.Load().Find(path);

        private static string Value(StoreEntry entry, string field) => entry.Values.Single(v => v.Name == field).Values.Single();

        [Fact]
        public void ImportToClientImportsIntoFoldersWithTemplateAndFieldsThenMovesTheSources()
        {
            string source = Path.Combine(_dir, "source"), done = Path.Combine(_dir, "done");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllText(Path.Combine(source, "b.txt"), "second");
            File.WriteAllText(Path.Combine(source, "c.log"), "not matched");

            FlowContext context;
            using (new DialogAnswerer())
                context = Run(WithElement(Connected(CALDADORBuiltInStep.ImportDoc, "SourceFilePath", source, "Pattern", "*.txt",
                    "LFFolderPath", "\\In\\%(FileName)", "LFDocumentName", "Doc %(FileName)", "LFTemplate", "Invoice",
                    "PostAction", "Move", "DestinationFolder", done), "LFFieldMapping", "LFField", "Customer", "LFValue", "from %(FileName)"));

            Assert.True(context.RunSuccess);
            StoreEntry a = Find("\\In\\a\\Doc a"), b = Find("\\In\\b\\Doc b");
            Assert.Equal("Invoice", a.Template);
            Assert.Equal("from a", Value(a, "Customer"));
            Assert.Equal("from b", Value(b, "Customer"));
            Assert.Equal("second", b.Pages.Single().Text);
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(done).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "c.log" }, Directory.GetFiles(source).Select(Path.GetFileName));
        }

        private static CALDADORStepDef AssignAmount(string amount) =>
            WithElement(Connected(CALDADORBuiltInStep.AssignField, "LFQuery", "Order", "AssignTemplateMode", "2", "NewTemplate", "Invoice"),
                "LFFieldMapping", "LFField", "Amount", "LFValue", amount);

        [Fact]
        public void AssignTemplateFieldsSetsTheFieldsOfTheHits()
        {
            FlowContext context;
            using (new DialogAnswerer())
                context = Run(AssignAmount("12.5"));

            Assert.True(context.RunSuccess);
            foreach (string name in new[] { "\\Order 17", "\\Order 18" })
            {
                Assert.Equal("Invoice", Find(name).Template);
                Assert.Equal("12.5", Value(Find(name), "Amount"));
            }
            Assert.Equal("Acme", Value(Find("\\Order 17"), "Customer"));
        }

        [Fact]
        public void AssignTemplateFieldsReportsAValueOfTheWrongType()
        {
            FlowContext context;
            var answerer = new DialogAnswerer();
            using (answerer)
            {
                context = Run(AssignAmount("twelve"));
                Thread.Sleep(500);
            }

            Assert.True(context.RunSuccess);
            Assert.Contains(answerer.Texts, t => t.Contains("(4)") && t.Contains("Error Code: 20036"));
            Assert.Contains(answerer.Texts, t => t.Contains("(5)") && t.Contains("Error Code: 20036"));
            Assert.Null(Find("\\Order 17").Template);
        }

        [Fact]
        public void ReadLFSearchPutsAColumnOfTheHitsIntoAToken()
        {
            var step = WithElement(Connected(CALDADORBuiltInStep.ReadLFSearch, "LFQuery", "{[]:[Customer]=\"*\"}"), "Column", "ColName", "Customer", "IsField", "True", "Token", "%(Customers)");
            FlowContext context = Run(WithElement(step, "Column", "ColName", "Name", "Token", "%(Names)"));

            Assert.True(context.RunSuccess);
            Assert.True(context.TryGetToken("%(Customers)", out LFCTokenValue customers));
            Assert.Equal(new[] { "Acme", "Bolt" }, customers.Value.OrderBy(v => v));
            Assert.True(context.TryGetToken("%(Names)", out LFCTokenValue names));
            Assert.Equal(new[] { "Order 17", "Order 18" }, names.Value.OrderBy(v => v));
        }

        private static CALDADORStepDef StartOnSearch(string process) =>
            WithElement(Connected(CALDADORBuiltInStep.StartBusinessProcessOnSearch, "LFQuery", "{LF:Name=\"Order 1?\"}", "BusinessProcessName", process),
                "WFParameterMapping", "WFParameterName", "Reason", "WFParameterValue", "check %(Who)");

        [Fact]
        public void StartBusinessProcessOnSearchStartsTheNamedProcessOnTheHits()
        {
            var who = new LFCTokenValue { Name = "%(Who)" };
            who.Value.Add("Eve");
            FlowContext context;
            using (new DialogAnswerer())
            {
                context = new FlowContext(new CALDADORFlowDef { Id = "flow-bp", Steps = new List<CALDADORStepDef> { StartOnSearch("approve") } }, null);
                context.AddOrUpdateToken("%(Who)", who);
                new Flow().Execute(context);
                for (int i = 0; i < 300 && !context.IsComplete; i++)
                    Thread.Sleep(100);
            }

            Assert.True(context.RunSuccess);
            List<StoreProcessStart> starts = RepositoryStore.Load().ProcessStarts;
            Assert.Equal(new[] { 4, 5 }, starts.Select(s => s.Entry).OrderBy(e => e));
            Assert.All(starts, s => Assert.Equal(7, s.Process));
            Assert.All(starts, s => Assert.Equal("check Eve", s.Parameters.Single(p => p.Key == "Reason").Value));
        }

        [Fact]
        public void StartBusinessProcessOnSearchRefusesAnUnknownName()
        {
            FlowContext context;
            var answerer = new DialogAnswerer();
            using (answerer)
                context = Run(StartOnSearch("Reject"));

            Assert.False(context.RunSuccess);
            Assert.Contains("CALDADOR Error Code: 20094", answerer.Texts);
            Assert.Empty(RepositoryStore.Load().ProcessStarts);
        }

        [Fact]
        public void RefusedSignInEndsTheFlowWithTheProgramsError()
        {
            RepositoryStore.Update(d => d.Users.RemoveAll(u => true));
            string output = Path.Combine(_dir, "tokens.xml");
            FlowContext context;
            var answerer = new DialogAnswerer();
            using (answerer)
                context = Run(Connected(CALDADORBuiltInStep.ReadLFSearch, "LFQuery", "Order"), Step(CALDADORBuiltInStep.Output, "FilePath", output));

            Assert.False(context.RunSuccess);
            Assert.Contains("CALDADOR Error Code: " + CALDADORServiceErrorCode.WindowsAuthFailed, answerer.Texts);
            Assert.False(File.Exists(output));
        }
    }

    /// <summary>The web-access works through the web-access server stand-in; the sign-in prompt is answered.</summary>
    [Collection("RepositoryStore")]
    public class WebAccessWorkTests : IClassFixture<WebAccessServerFixture>
    {
        private readonly WebAccessServerFixture _wa;

        public WebAccessWorkTests(WebAccessServerFixture wa)
        {
            _wa = wa;
            RepositoryStore.Folder = wa.Dir;
        }

        private CALDADORStepDef Step(CALDADORBuiltInStep type, params string[] attributes) =>
            RepositoryWorkTests.Step(type, new[] { "WAUrl", _wa.Url, "LFRepository", "Repo" }.Concat(attributes).ToArray());

        [Fact]
        public void ImportToWAImportsTheFileWithItsFields()
        {
            string file = Path.Combine(_wa.Dir, "note-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
            File.WriteAllText(file, "hello");
            var step = Step(CALDADORBuiltInStep.ImportToWA, "SourceFilePath", file, "LFFolderPath", "\\WA\\New", "LFDocumentName", "%(FileName)", "LFTemplate", "Invoice", "PostAction", "Delete");
            step.Elements.Add(new CALDADORElementDef { Name = "LFFieldMapping", Attributes = { new CALDADORAttributeDef { Name = "LFField", Value = "Customer" }, new CALDADORAttributeDef { Name = "LFValue", Value = "web %(FileName)" } } });

            FlowContext context;
            using (new DialogAnswerer("anna", "secret"))
                context = RepositoryWorkTests.Run(step);

            Assert.True(context.RunSuccess);
            StoreEntry entry = RepositoryStore.Load().Find("\\WA\\New\\" + Path.GetFileNameWithoutExtension(file));
            Assert.Equal("Invoice", entry.Template);
            Assert.Equal("web " + Path.GetFileNameWithoutExtension(file), entry.Values.Single(v => v.Name == "Customer").Values.Single());
            Assert.Equal("hello", entry.Pages.Single().Text);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void AssignTemplateFieldsThroughWASetsTheFieldsOfTheHits()
        {
            string name = "Contract " + Guid.NewGuid().ToString("N").Substring(0, 6);
            RepositoryStore.Update(d => d.Add(new StoreEntry { Parent = 1, Name = name, Type = EntryType.Document }));
            var step = Step(CALDADORBuiltInStep.AssignFieldThroughWA, "LFQuery", "{LF:Name=\"" + name + "\"}", "AssignTemplateMode", "2", "NewTemplate", "Invoice");
            step.Elements.Add(new CALDADORElementDef { Name = "LFFieldMapping", Attributes = { new CALDADORAttributeDef { Name = "LFField", Value = "Amount" }, new CALDADORAttributeDef { Name = "LFValue", Value = "7" } } });

            FlowContext context;
            using (new DialogAnswerer("anna", "secret"))
                context = RepositoryWorkTests.Run(step);

            Assert.True(context.RunSuccess);
            StoreEntry entry = RepositoryStore.Load().Find("\\" + name);
            Assert.Equal("Invoice", entry.Template);
            Assert.Equal("7", entry.Values.Single(v => v.Name == "Amount").Values.Single());
        }
    }
}
