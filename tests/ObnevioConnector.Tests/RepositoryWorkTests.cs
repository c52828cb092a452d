/*
 * Runs repository steps through whole flows with Test.Run and checks their effects in the
 * file-backed RepositoryStore, which Find and Value read back. RepositoryWorkTests seeds its own
 * store in each test's temp folder and answers dialogs with DialogAnswerer, whose recorded texts
 * let tests count prompts or find an error code. WebAccessWorkTests shares one web-access server
 * fixture across its tests and points the store at the fixture's folder. Its Step helper gives
 * every step the server address, repository and Windows sign-in. Because that store outlives each
 * test, its entries and files get unique names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// The repository works run in flows against the repository and desktop-client stand-ins, over
    /// a store in a temp folder. The Windows account signs in by itself (WindowsAuth).
    /// </summary>
    public class RepositoryWorkTests : TempFolderTests
    {
        /// <summary>
        /// Entries get ids in the order they are added, after the root's id 1. The In folder is 2,
        /// which is why folder a uses Parent = 2, and the orders 17 and 18 become 4 and 5, the ids
        /// the process tests expect.
        /// </summary>
        public RepositoryWorkTests()
        {
            Test.SeedStore(Path.Combine(Dir, "store"), data =>
            {
                // The Windows account can create entries, has client compatibility and is an
                // administrator; the cloud test adds a separate user.
                data.Users.Add(Test.WindowsUser(FeatureRights.CreateEntries | FeatureRights.RWAClientCompatibility | FeatureRights.LFAdmin));
                data.Fields.Add(new FieldInfo { Name = "Customer" });
                // Amount is numeric, which the wrong-type test relies on; the Invoice template
                // uses both fields.
                data.Fields.Add(new FieldInfo { Name = "Amount", FieldType = FieldType.Number });
                data.Templates.Add(Test.Template("Invoice", "Customer", "Amount"));
                data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 7, Name = "Approve" });
                data.Add(new StoreEntry { Parent = 1, Name = "In", Type = EntryType.Folder });
                data.Add(new StoreEntry { Parent = 2, Name = "a", Type = EntryType.Folder });
                // Only Customer has a value on the orders, so Amount starts empty.
                data.Add(new StoreEntry { Parent = 1, Name = "Order 17", Type = EntryType.Document, Values = { new StoreValue { Name = "Customer", Values = { "Acme" } } } });
                data.Add(new StoreEntry { Parent = 1, Name = "Order 18", Type = EntryType.Document, Values = { new StoreValue { Name = "Customer", Values = { "Bolt" } } } });
            });
        }

        /// <summary>
        /// Each call loads the store afresh, so it sees what the run wrote.
        /// </summary>
        private static StoreEntry Find(string path) => RepositoryStore.Load().Find(path);

        /// <summary>
        /// Single on both levels: the entry must hold exactly one value row for the field, and that
        /// row exactly one value.
        /// </summary>
        private static string Value(StoreEntry entry, string field) => entry.Values.Single(v => v.Name == field).Values.Single();

        [Fact]
        public void ImportToClientImportsIntoFoldersWithTemplateAndFieldsThenMovesTheSources()
        {
            string source = Path.Combine(Dir, "source"), done = Path.Combine(Dir, "done");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllText(Path.Combine(source, "b.txt"), "second");
            // Only the two .txt files match the pattern, so c.log must stay behind.
            File.WriteAllText(Path.Combine(source, "c.log"), "not matched");

            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(Test.Connected(CALDADORBuiltInStep.ImportDoc, "SourceFilePath", source, "Pattern", "*.txt",
                    "LFFolderPath", "\\In\\%(FileName)", "LFDocumentName", "Doc %(FileName)", "LFTemplate", "Invoice",
                    "PostAction", "Move", "DestinationFolder", done).With("LFFieldMapping", "LFField", "Customer", "LFValue", "from %(FileName)")
                    .With("LFFieldMapping", "LFField", "Amount", "LFValue", "12.5"));

            Assert.True(context.RunSuccess);
            // %(FileName) is the source's name without extension, so a.txt goes to \In\a as Doc a.
            // \In\a was seeded, while the import must create \In\b.
            StoreEntry a = Find("\\In\\a\\Doc a"), b = Find("\\In\\b\\Doc b");
            Assert.Equal("Invoice", a.Template);
            Assert.Equal("from a", Value(a, "Customer"));
            // Value returns the stored text, so Amount is compared as the string 12.5.
            Assert.Equal("12.5", Value(a, "Amount"));
            Assert.Equal("from b", Value(b, "Customer"));
            // The imported page holds the file's text.
            Assert.Equal("second", b.Pages.Single().Text);
            // The Move post action takes both imported files to the destination folder.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(done).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "c.log" }, Directory.GetFiles(source).Select(Path.GetFileName));
        }

        [Fact]
        public void ImportToClientAsksAgainAfterAWrongPdfPasswordThenImportsThePages()
        {
            string file = Path.Combine(Dir, "locked.pdf");
            Test.Pdf(file, "right", "first page", "second page");

            FlowContext context;
            // The answerer gives the wrong PDF password first and the right one second.
            var answerer = new DialogAnswerer(null, null, "wrong", "right");
            using (answerer)
                context = Test.Run(Test.Connected(CALDADORBuiltInStep.ImportDoc, "SourceFilePath", file, "LFFolderPath", "\\In", "LFDocumentName", "%(FileName)"));

            Assert.True(context.RunSuccess);
            // Two Password prompts, because the wrong answer leads to a second one.
            Assert.Equal(2, answerer.Texts.Count(t => t == "Password"));
            // The document takes the file name without extension, and each PDF page becomes a page
            // with its text.
            Assert.Equal(new[] { "first page", "second page" }, Find("\\In\\locked").Pages.Select(p => p.Text));
        }

        [Fact]
        public void ImportToClientKeepsAPdfWithoutPagesWhenTheUserTurnedPageGenerationOff()
        {
            // A [Settings] attribute with value 0 on the seeded user turns page generation off for
            // PDF imports.
            RepositoryStore.Update(d =>
            {
                d.Users[0].Attributes.Add(new StoreAttribute { Key = "[Settings]ImportPDFPages", Value = "0" });
                return d;
            });
            string file = Path.Combine(Dir, "open.pdf");
            Test.Pdf(file, null, "only page");

            FlowContext context = Test.Run(Test.Connected(CALDADORBuiltInStep.ImportDoc, "SourceFilePath", file, "LFFolderPath", "\\In", "LFDocumentName", "%(FileName)"));

            Assert.True(context.RunSuccess);
            // The document is still created, but without pages.
            Assert.Empty(Find("\\In\\open").Pages);
        }

        /// <summary>The search keeps no more hits than the user's full-text result limit (a "[Settings]" attribute) allows.</summary>
        [Fact]
        public void ReadLFSearchKeepsNoMoreHitsThanTheUsersLimit()
        {
            RepositoryStore.Update(d =>
            {
                // A limit of 1 while the query Order matches both seeded orders, so a single name
                // is expected.
                d.Users[0].Attributes.Add(new StoreAttribute { Key = "[Settings]SearchFullTextResultLimit", Value = "1" });
                return d;
            });

            // The Column part writes the Name column of the hits into %(Names).
            FlowContext context = Test.Run(Test.Connected(CALDADORBuiltInStep.ReadLFSearch, "LFQuery", "Order").With("Column", "ColName", "Name", "Token", "%(Names)"));

            Assert.True(context.RunSuccess);
            Assert.True(context.TryGetToken("%(Names)", out LFCTokenValue names));
            Assert.Single(names.Value);
        }

        /// <summary>
        /// Assigns the Invoice template and an Amount to every hit of the query Order, which means
        /// both seeded orders.
        /// </summary>
        private static CALDADORStepDef AssignAmount(string amount) =>
            Test.Connected(CALDADORBuiltInStep.AssignField, "LFQuery", "Order", "AssignTemplateMode", "2", "NewTemplate", "Invoice")
                .With("LFFieldMapping", "LFField", "Amount", "LFValue", amount);

        [Fact]
        public void AssignTemplateFieldsSetsTheFieldsOfTheHits()
        {
            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(AssignAmount("12.5"));

            Assert.True(context.RunSuccess);
            foreach (string name in new[] { "\\Order 17", "\\Order 18" })
            {
                Assert.Equal("Invoice", Find(name).Template);
                Assert.Equal("12.5", Value(Find(name), "Amount"));
            }
            // The Customer value seeded on the order survives the template assignment.
            Assert.Equal("Acme", Value(Find("\\Order 17"), "Customer"));
        }

        [Fact]
        public void AssignTemplateFieldsReportsAValueOfTheWrongType()
        {
            FlowContext context;
            var answerer = new DialogAnswerer();
            using (answerer)
            {
                context = Test.Run(AssignAmount("twelve"));
                // Twelve cannot go into the numeric Amount field. One error message is expected
                // for each hit, carrying 4 or 5, the ids of the two orders, and code 20036.
                Assert.True(answerer.WaitFor(t => t.Contains("(4)") && t.Contains("Error Code: 20036")));
                Assert.True(answerer.WaitFor(t => t.Contains("(5)") && t.Contains("Error Code: 20036")));
            }

            // The run still counts as successful, yet no template was assigned.
            Assert.True(context.RunSuccess);
            Assert.Null(Find("\\Order 17").Template);
        }

        [Fact]
        public void ReadLFSearchPutsAColumnOfTheHitsIntoAToken()
        {
            // The query matches every entry with any Customer value, here the two orders; with
            // IsField set, Customer is read from the field values, while Name gives the entry
            // names.
            FlowContext context = Test.Run(Test.Connected(CALDADORBuiltInStep.ReadLFSearch, "LFQuery", "{[]:[Customer]=\"*\"}")
                .With("Column", "ColName", "Customer", "IsField", "True", "Token", "%(Customers)").With("Column", "ColName", "Name", "Token", "%(Names)"));

            Assert.True(context.RunSuccess);
            Assert.True(context.TryGetToken("%(Customers)", out LFCTokenValue customers));
            Assert.Equal(new[] { "Acme", "Bolt" }, customers.Value.OrderBy(v => v));
            Assert.True(context.TryGetToken("%(Names)", out LFCTokenValue names));
            Assert.Equal(new[] { "Order 17", "Order 18" }, names.Value.OrderBy(v => v));
        }

        /// <summary>
        /// Order 1? matches a name with one character after Order 1, so both orders 17 and 18; the
        /// parameter value holds a token to be expanded.
        /// </summary>
        private static CALDADORStepDef StartOnSearch(string process) =>
            Test.Connected(CALDADORBuiltInStep.StartBusinessProcessOnSearch, "LFQuery", "{LF:Name=\"Order 1?\"}", "BusinessProcessName", process)
                .With("WFParameterMapping", "WFParameterName", "Reason", "WFParameterValue", "check %(Who)");

        [Fact]
        public void StartBusinessProcessOnSearchStartsTheNamedProcessOnTheHits()
        {
            // The name is given in lower case while the seeded process is Approve, and the test
            // expects it to be found anyway.
            var context = Test.Context(StartOnSearch("approve"));
            context.AddOrUpdateToken("%(Who)", Test.Token("%(Who)", "Eve"));
            using (new DialogAnswerer())
                Test.Run(context);

            Assert.True(context.RunSuccess);
            List<StoreProcessStart> starts = RepositoryStore.Load().ProcessStarts;
            // Entries 4 and 5 are the two orders, process 7 is the seeded Approve, and %(Who) has
            // been expanded in the parameter.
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
                context = Test.Run(StartOnSearch("Reject"));

            // No process has that name, so the flow fails with error 20094 and starts nothing.
            Assert.False(context.RunSuccess);
            Assert.Contains("CALDADOR Error Code: 20094", answerer.Texts);
            Assert.Empty(RepositoryStore.Load().ProcessStarts);
        }

        [Fact]
        public void StartWorkflowOnSearchStartsTheWorkflowOnTheHits()
        {
            // The workflow is named by its address and name; the test expects the same two starts
            // of process 7 as the business-process step makes.
            var step = Test.Connected(CALDADORBuiltInStep.StartWorkflowOnSearch, "LFQuery", "{LF:Name=\"Order 1?\"}", "WorkflowUrl", "http://localhost/workflow", "WorkflowName", "approve");
            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(step);

            Assert.True(context.RunSuccess);
            List<StoreProcessStart> starts = RepositoryStore.Load().ProcessStarts;
            Assert.Equal(new[] { 4, 5 }, starts.Select(s => s.Entry).OrderBy(e => e));
            Assert.All(starts, s => Assert.Equal(7, s.Process));
        }

        /// <summary>The workflow starts on the document that the step before imported, with the values of a multi-value parameter.</summary>
        [Fact]
        public void StartWorkflowAfterOtherActionStartsTheWorkflowOnTheImportedDocument()
        {
            // The import gives no document name, so the entry is found by the file's name as
            // \In\c.
            string file = Path.Combine(Dir, "c.txt");
            File.WriteAllText(file, "third");
            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(Test.Connected(CALDADORBuiltInStep.ImportDoc, "SourceFilePath", file, "LFFolderPath", "\\In"),
                    Test.Step(CALDADORBuiltInStep.StartWorkflowAfterOtherAction, "WorkflowUrl", "http://localhost/workflow", "WorkflowName", "Approve", "StartingEntryOrigin", "0")
                        .With("WFParameterMapping", "WFParameterName", "Reviewers", "WFParameterIsMultiValue", "True", "WFParameterValue", "Eve", "WFParameterValue", "%(FileName)"));

            Assert.True(context.RunSuccess);
            StoreProcessStart start = Assert.Single(RepositoryStore.Load().ProcessStarts);
            Assert.Equal(Find("\\In\\c").Id, start.Entry);
            Assert.Equal(7, start.Process);
            // The multi-value parameter yields one row per value, in order, the second being
            // %(FileName) expanded to c.
            Assert.Equal(new[] { "Eve", "c" }, start.Parameters.Where(p => p.Key == "Reviewers").Select(p => p.Value));
        }

        /// <summary>
        /// ImportCurrentDoc adds the flow's import files (the command line's /importfile) to the document open in the
        /// client and starts the step's business process on it; the viewer's refresh after it needs Windows (user32), so
        /// the run fails there under Mono. The client stand-in keeps its windows while the process runs: this test's
        /// viewer is the only one.
        /// </summary>
        [Fact]
        public void ImportCurrentDocAddsThePagesToTheOpenDocumentAndStartsTheProcessOnIt()
        {
            string file = Path.Combine(Dir, "c.txt");
            File.WriteAllText(file, "third");
            // The id of the order that the client will have open, which receives the page and the
            // process start.
            int order = Find("\\Order 17").Id;
            var running = (System.Collections.IList)typeof(ClientManager).GetField("Running", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            running.Clear();
            FlowContext context = Test.Context(Test.Step(CALDADORBuiltInStep.ImportCurrentDoc, "BusinessProcessName", "Approve"));
            context.ImportSourceFiles = new List<string> { file };
            Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", "true");
            try
            {
                using (var clients = new ClientManager())
                {
                    clients.LogIn(new LaunchOptions { ServerName = "localhost", RepositoryName = "Repo" }, out MainWindow window);
                    window.OpenDocumentById(order, new OpenOptions());
                }
                // The run's outcome is not asserted, since the viewer refresh that follows fails
                // here; only the store is checked.
                using (new DialogAnswerer())
                    Test.Run(context);
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", null);
                running.Clear();
            }
            // The import file's text becomes the only page of Order 17, and the single process
            // start is on that order.
            Assert.Equal("third", Find("\\Order 17").Pages.Single().Text);
            Assert.Equal(order, Assert.Single(RepositoryStore.Load().ProcessStarts).Entry);
        }

        [Fact]
        public void CloudSignInLaunchesTheClientWithTheTokenAndHostItKeeps()
        {
            // A fresh cloud user with a password and a ticket, so no earlier sign-in can be
            // reused.
            string user = "cloud-" + Guid.NewGuid().ToString("N");
            RepositoryStore.Update(d =>
            {
                d.Users.Add(new StoreUser { Name = user, Password = "pw", Ticket = Guid.NewGuid().ToString("N"), Rights = FeatureRights.PerformQuick });
                return 0;
            });
            var answerer = new DialogAnswerer(user, "pw");
            Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", "true");
            try
            {
                using (answerer)
                {
                    // The same cloud step runs twice under one answerer.
                    Assert.True(Test.Run(Test.Step(CALDADORBuiltInStep.OpenLFClient, "IsCloud", "True")).RunSuccess);
                    Assert.True(Test.Run(Test.Step(CALDADORBuiltInStep.OpenLFClient, "IsCloud", "True")).RunSuccess);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", null);
            }

            // Only one prompt was answered, so the second run signed in without asking, using what
            // the first kept.
            Assert.Single(answerer.Texts);
            using (var clients = new ClientManager())
                Assert.Equal(2, clients.GetAllClientWindows(ClientWindowType.Main).Count(w => w.GetCurrentRepository().UserName == user));
        }

        [Fact]
        public void RefusedSignInEndsTheFlowWithTheProgramsError()
        {
            // Removes every user, so the Windows sign-in is refused.
            RepositoryStore.Update(d => d.Users.RemoveAll(u => true));
            string output = Path.Combine(Dir, "tokens.xml");
            FlowContext context;
            var answerer = new DialogAnswerer();
            using (answerer)
                context = Test.Run(Test.Connected(CALDADORBuiltInStep.ReadLFSearch, "LFQuery", "Order"), Test.Step(CALDADORBuiltInStep.Output, "FilePath", output));

            Assert.False(context.RunSuccess);
            // The dialog shows the program's WindowsAuthFailed code, the run fails, and the Output
            // step after the search never writes its file.
            Assert.Contains("CALDADOR Error Code: " + CALDADORServiceErrorCode.WindowsAuthFailed, answerer.Texts);
            Assert.False(File.Exists(output));
        }
    }

    /// <summary>The web-access works through the web-access server stand-in, signed in with the Windows account.</summary>
    public class WebAccessWorkTests : IClassFixture<WebAccessServerFixture>
    {
        /// <summary>
        /// One fixture serves every test in the class, and its folder holds the store the server
        /// reads.
        /// </summary>
        private readonly WebAccessServerFixture _wa;

        public WebAccessWorkTests(WebAccessServerFixture wa)
        {
            _wa = wa;
            // Points the store at the fixture's folder, so Load and Update here see what the
            // server writes.
            RepositoryStore.Folder = wa.Dir;
        }

        /// <summary>
        /// Puts the server address, the repository Repo and the Windows sign-in before the step's
        /// own attributes.
        /// </summary>
        private CALDADORStepDef Step(CALDADORBuiltInStep type, params string[] attributes) =>
            Test.Step(type, new[] { "WAUrl", _wa.Url, "LFRepository", "Repo", "WindowsAuth", "True" }.Concat(attributes).ToArray());

        [Fact]
        public void ImportToWAImportsTheFileWithItsFields()
        {
            // The store and folder are shared by the class, so each file name gets a random
            // six-character part.
            string file = Path.Combine(_wa.Dir, "note-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
            File.WriteAllText(file, "hello");
            var step = Step(CALDADORBuiltInStep.ImportToWA, "SourceFilePath", file, "LFFolderPath", "\\WA\\New", "LFDocumentName", "%(FileName)", "LFTemplate", "Invoice", "PostAction", "Delete")
                .With("LFFieldMapping", "LFField", "Customer", "LFValue", "web %(FileName)");

            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(step);

            Assert.True(context.RunSuccess);
            StoreEntry entry = RepositoryStore.Load().Find("\\WA\\New\\" + Path.GetFileNameWithoutExtension(file));
            Assert.Equal("Invoice", entry.Template);
            Assert.Equal("web " + Path.GetFileNameWithoutExtension(file), entry.Values.Single(v => v.Name == "Customer").Values.Single());
            Assert.Equal("hello", entry.Pages.Single().Text);
            // The Delete post action has removed the source file.
            Assert.False(File.Exists(file));
        }

        /// <summary>The address is opened as the shell opens it; here a script stands for the browser.</summary>
        [Fact]
        public void OpenWAUrlOpensTheAddressWithTheQueryOfItsTokens()
        {
            string dir = Test.NewFolder();
            // The script touches a file named after its own path plus .opened, so running it
            // leaves a mark that the address was opened.
            File.WriteAllText(Path.Combine(dir, "open.sh"), "#!/bin/sh\ntouch \"$0.opened\"\n");
            // chmod has to finish before the step can run the script.
            Process.Start("chmod", "+x " + Path.Combine(dir, "open.sh")).WaitForExit();
            // {0} in the address is replaced by the query, here the token %(Page), which gives the
            // script's path.
            FlowContext context = Test.Context(Test.Step(CALDADORBuiltInStep.OpenWAUrl, "Url", dir + "/{0}", "LFQuery", "%(Page)"));
            context.AddOrUpdateToken("%(Page)", Test.Token("%(Page)", "open.sh"));

            Assert.True(Test.Run(context).RunSuccess);
            // The script may run after the step ends, so the test waits up to five seconds for its
            // mark.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(dir, "open.sh.opened")), 5000));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ImportToWAAsksAgainAfterAWrongPdfPasswordThenImportsThePages()
        {
            string file = Path.Combine(_wa.Dir, "locked-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".pdf");
            Test.Pdf(file, "right", "first page", "second page");

            FlowContext context;
            var answerer = new DialogAnswerer(null, null, "wrong", "right");
            using (answerer)
                context = Test.Run(Step(CALDADORBuiltInStep.ImportToWA, "SourceFilePath", file, "LFFolderPath", "\\WA\\Pdf", "LFDocumentName", "%(FileName)"));

            Assert.True(context.RunSuccess);
            Assert.Equal(2, answerer.Texts.Count(t => t == "Password"));
            // Unlike the client import, the web-access entry keeps the file's extension in its
            // name.
            StoreEntry entry = RepositoryStore.Load().Find("\\WA\\Pdf\\" + Path.GetFileName(file));
            Assert.Equal(new[] { "first page", "second page" }, entry.Pages.Select(p => p.Text));
        }

        [Fact]
        public void AssignTemplateFieldsThroughWASetsTheFieldsOfTheHits()
        {
            // A unique name, since the shared store keeps entries from other tests.
            string name = "Contract " + Guid.NewGuid().ToString("N").Substring(0, 6);
            RepositoryStore.Update(d => d.Add(new StoreEntry { Parent = 1, Name = name, Type = EntryType.Document }));
            var step = Step(CALDADORBuiltInStep.AssignFieldThroughWA, "LFQuery", "{LF:Name=\"" + name + "\"}", "AssignTemplateMode", "2", "NewTemplate", "Invoice")
                .With("LFFieldMapping", "LFField", "Amount", "LFValue", "7");

            FlowContext context;
            using (new DialogAnswerer())
                context = Test.Run(step);

            Assert.True(context.RunSuccess);
            StoreEntry entry = RepositoryStore.Load().Find("\\" + name);
            Assert.Equal("Invoice", entry.Template);
            // Amount holds the text 7 and the template is Invoice, both set through the web
            // service.
            Assert.Equal("7", entry.Values.Single(v => v.Name == "Amount").Values.Single());
        }
    }
}
