/*
 * Runs the web-access client library against a real web-access server on a free loopback port,
 * over a store seeded in a temp folder. The fixture seeds two users, three fields, two templates,
 * a volume and business process 7, then starts the server. xUnit builds one fixture per test class
 * and disposes it after the last test, which stops the server and deletes the folder. Each test
 * signs in, calls one client operation, then reloads the store from disk through RepositoryStore,
 * whose Folder the test constructor points at the fixture folder. Because the fixture is shared,
 * entries one test creates stay in the store for the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Obnevio.RepositoryAccess;
using Obnevio.WebAccess.ClientLib;
using Obnevio.WebAccess.ClientLib.WebAccess;
using Xunit;
using WAFeatureRights = Obnevio.WebAccess.ClientLib.WebAccess.FeatureRights;

namespace ObnevioConnector.Tests
{
    /// <summary>The web-access server stand-in on a free loopback port, over a store in a temp folder.</summary>
    public sealed class WebAccessServerFixture : IDisposable
    {
        /// <summary>
        /// Owned by the fixture and stopped in Dispose before the folder is removed.
        /// </summary>
        private readonly Obnevio.WebAccessServer.WebAccessServer server;

        public WebAccessServerFixture()
        {
            // Seeding comes before the server is constructed, so the server starts over a
            // populated store.
            Test.SeedStore(Dir, data =>
            {
                // The only user with a password; SignIn and the refused-password test both rely on
                // these credentials.
                data.Users.Add(new StoreUser { Name = "anna", Password = "secret", Attributes = { new StoreAttribute { Key = "[WebAccess]FeatureRights", Value = "Search Import AssignTemplate" } } });
                // A second user named after the current OS account, with the same rights and no
                // password set.
                data.Users.Add(new StoreUser { Name = Environment.UserName, Attributes = { new StoreAttribute { Key = "[WebAccess]FeatureRights", Value = "Search Import AssignTemplate" } } });
                // The de-DE name is read back as "Kunde" through GetAllFieldLocalizedNames.
                data.Fields.Add(new FieldInfo { Name = "Customer", Names = { new StoreName { Culture = "de-DE", Text = "Kunde" } } });
                // A number field: the double 12.5 written through CreateDocument is read back from
                // the store as the string "12.5".
                data.Fields.Add(new FieldInfo { Name = "Amount", FieldType = FieldType.Number });
                // Multi-value, so both "a" and "b" survive in one field value.
                data.Fields.Add(new FieldInfo { Name = "Tags", IsMultiValue = true });
                // Templates are asserted back in this seeding order: Invoice, then Contract.
                data.Templates.Add(Test.Template("Invoice", "Customer", "Amount"));
                data.Templates.Add(Test.Template("Contract", "Customer"));
                data.Volumes.Add(new VolumeInfo { Name = "Scans" });
                // Id 7 is what the business-process test finds in the recorded process starts.
                data.BusinessProcesses.Add(new BusinessProcessInfo { Id = 7, Name = "Approve" });
            });
            int port = Test.FreePort();
            server = new Obnevio.WebAccessServer.WebAccessServer(port);
            // The wizard tests derive the server authority and the scan-page address from this
            // exact path, so it must stay as it is.
            Url = "http://127.0.0.1:" + port + "/webaccess/app_services/ConnectorIntegrationService.asmx";
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Dir already names the folder
        /// when SeedStore uses it.
        /// </summary>
        public string Dir { get; } = Test.NewFolder();
        public string Url { get; }

        /// <summary>
        /// Each call returns a new client signed in as anna; the caller disposes it.
        /// </summary>
        public WebAccessClientLib SignIn()
        {
            var client = new WebAccessClientLib(Url, "Repo");
            client.Login("anna", "secret");
            return client;
        }

        public void Dispose()
        {
            server.Dispose();
            // Recursive, so everything seeded or imported during the tests goes too.
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>WebAccessClientLib as 001 uses it (ImportDocToWA, SearchRepositoryFromWATaskWork, AssignTemplateFieldsThroughWA) against the stand-in.</summary>
    public class WebAccessClientLibTests : IClassFixture<WebAccessServerFixture>
    {
        private readonly WebAccessServerFixture wa;

        public WebAccessClientLibTests(WebAccessServerFixture wa)
        {
            this.wa = wa;
            // Static, so the store loaded by the assertions is the one this class's server writes
            // to.
            RepositoryStore.Folder = wa.Dir;
        }

        /// <summary>
        /// params lets one call carry several values, as the multi-value Tags field needs.
        /// </summary>
        private static WAFieldValue Value(string field, params object[] values) => new WAFieldValue { fieldName = field, fieldValue = values };

        /// <summary>
        /// Reloads the store on every call and returns null when the entry has no value for the
        /// field, which is how a cleared field is detected.
        /// </summary>
        private static List<string> Values(int entry, string field) => RepositoryStore.Load().Entry(entry).Values.Find(v => v.Name == field)?.Values;

        [Fact]
        public void SignInKeepsTheSessionAndRightsAndAWrongPasswordIsRefused()
        {
            using (var client = new WebAccessClientLib(wa.Url, "Repo"))
            {
                // The library takes the server's own message out of the SOAP fault.
                Assert.Equal("[9010] Access denied. The user name or password is not valid.", Assert.ThrowsAny<Exception>(() => client.Login("anna", "wrong")).Message);
                // After a failed login the client still has no session, so further calls throw.
                Assert.ThrowsAny<Exception>(() => client.GetAllTemplates());

                Assert.NotNull(client.Login("anna", "secret"));
                Assert.True(client.HasFeatureRight(WAFeatureRights.STANDARD_SEARCH_PANE_OPERATIONS));
                Assert.True(client.HasFeatureRight(WAFeatureRights.CanAssignTemplate));
                // anna's rights grant search and template assignment but not this one.
                Assert.False(client.HasFeatureRight(WAFeatureRights.OPEN_ENTRY_ALL_INFORMATION));
                Assert.Equal(new[] { "Invoice", "Contract" }, client.GetAllTemplates().Select(t => t.name));
            }
        }

        [Fact]
        public void DocumentWithFieldValuesIsCreatedInANewFolder()
        {
            using (WebAccessClientLib client = wa.SignIn())
            {
                // The settings ImportDocToWA reads: volume and template ids, field definitions, localised names.
                int volume = client.GetVolumes().Single(v => v.name == "Scans").id;
                int template = client.GetAllTemplates().Single(t => t.name == "Invoice").id;
                Assert.True(client.GetAllFieldDefinitions().Single(f => f.name == "Tags").multiValue);
                Assert.Equal("Kunde", client.GetAllFieldLocalizedNames().Single(n => n.PrimaryName == "Customer").LocalizedMapping.Single().Value);

                // The folder \Invoices\2026 was not seeded; the stored path shows the document
                // placed under it.
                int id = client.CreateDocument("Invoice 1", @"\Invoices\2026", true, volume, template,
                    new[] { Value("Customer", "ACME"), Value("Amount", 12.5), Value("Tags", "a", "b") });

                StoreData data = RepositoryStore.Load();
                Assert.Equal(@"\Invoices\2026\Invoice 1", data.PathOf(data.Entry(id)));
                Assert.Equal("Invoice", data.Entry(id).Template);
                Assert.Equal("Scans", data.Entry(id).Volume);
                Assert.Equal(new[] { "12.5" }, Values(id, "Amount"));
                Assert.Equal(new[] { "a", "b" }, Values(id, "Tags"));
            }
        }

        [Fact]
        public void TextFileAndImageAreImportedAndFound()
        {
            string text = Path.Combine(wa.Dir, "letter.txt");
            // The text is 70,004 characters and is compared whole against the stored page, so
            // nothing may be cut off.
            File.WriteAllText(text, new string('x', 70000) + " end");
            string image = Path.Combine(wa.Dir, "scan.png");
            using (var bitmap = new Bitmap(8, 8))
                bitmap.Save(image, ImageFormat.Png);
            using (WebAccessClientLib client = wa.SignIn())
            {
                int letter = client.ImportText("Letter", @"\Mail", true, -1, -1, new WAFieldValue[0], text);
                int scan = client.ImportImages("Photo", @"\Mail", true, -1, -1, new[] { Value("Customer", "Zeta") }, image);

                StoreData data = RepositoryStore.Load();
                Assert.Equal(File.ReadAllText(text), data.Entry(letter).Pages.Single().Text);
                Assert.Equal(File.ReadAllBytes(image), data.Entry(scan).Pages.Single().Image);

                // Three alternatives: the scan matches by its Customer value, the letter by name
                // and the folder by name.
                List<WASearchResult> hits = client.GetConnectorSearchResultsFromWA("Zeta | {LF:Name=\"Letter\"} | {LF:Name=\"Mail\"}", 30000);
                // Entry type 2 marks the documents; ordering by id makes the check independent of
                // result order.
                Assert.Equal(new[] { letter, scan }, hits.Where(h => h.EntryType == 2).Select(h => h.Id).OrderBy(i => i));
                WASearchResult folder = Assert.Single(hits, h => h.EntryType == 0);
                Assert.Equal(@"\Mail", folder.Path);
                // The second search API returns only the scan, with its full path.
                Assert.Equal(@"\Mail\Photo", Assert.Single(client.GetConnectorSearchResults("Zeta")).path);
            }
        }

        [Fact]
        public void TemplateAndFieldsAreChanged()
        {
            using (WebAccessClientLib client = wa.SignIn())
            {
                int invoice = client.GetAllTemplates().Single(t => t.name == "Invoice").id;
                int contract = client.GetAllTemplates().Single(t => t.name == "Contract").id;
                int id = client.CreateDocument("Deal", @"\Deals", true, -1, invoice, new[] { Value("Customer", "Old"), Value("Amount", 3L) });

                // Assigning Contract sets Customer to "New"; an empty value array for Amount
                // removes that field entirely.
                client.ApplyTemplateAndFieldChanges(new[] { id }, TemplateOperation.AssignTemplate, contract,
                    new[] { new WAFieldValueUpdate { fieldName = "Customer", fieldValue = new object[] { "New" } }, new WAFieldValueUpdate { fieldName = "Amount", fieldValue = new object[0] } });
                Assert.Equal("Contract", RepositoryStore.Load().Entry(id).Template);
                Assert.Equal(new[] { "New" }, Values(id, "Customer"));
                Assert.Null(Values(id, "Amount"));

                // Removing the template leaves the entry's field values in place.
                client.ApplyTemplateAndFieldChanges(new[] { id }, TemplateOperation.RemoveTemplate, 0, new WAFieldValueUpdate[0]);
                Assert.Null(RepositoryStore.Load().Entry(id).Template);
                Assert.Equal(new[] { "New" }, Values(id, "Customer"));
            }
        }

        [Fact]
        public void BusinessProcessStartsOnAnEntry()
        {
            using (WebAccessClientLib client = wa.SignIn())
            {
                int id = client.CreateDocument("Request", @"\", false, -1, -1, new WAFieldValue[0]);
                // Picked by name as BusinessProcessWorkWithWA picks it.
                BPInfo process = client.GetAllBusinessProcessInfo().Single(p => p.name == "Approve");

                // Entry 99999 was never created, so its start fails while the real entry's
                // succeeds; results come back in input order.
                StartBusinessProcessResult[] results = client.StartBusinessProcess(new[] { id, 99999 }, process.id);

                Assert.Equal(new[] { true, false }, results.Select(r => r.success));
                // The start is recorded against process 7 and the signed-in user.
                Assert.Contains(RepositoryStore.Load().ProcessStarts, s => s.Process == 7 && s.Entry == id && s.User == "anna");
            }
        }
    }
}
