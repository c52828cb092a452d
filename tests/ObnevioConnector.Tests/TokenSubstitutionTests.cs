using System;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// A store in a temp folder: the Windows account (Windows sign-in), fields, the Invoice template,
    /// folder \Deals and document \Deals\Offer (Tags).
    /// </summary>
    public abstract class StoreTests : TempFolderTests
    {
        protected StoreTests()
        {
            Test.SeedStore(Dir, data =>
            {
                data.Users.Add(Test.WindowsUser(FeatureRights.CreateEntries | FeatureRights.PerformQuick));
                data.Fields.Add(new FieldInfo { Name = "Customer" });
                data.Fields.Add(new FieldInfo { Name = "Amount", FieldType = FieldType.Number });
                data.Fields.Add(new FieldInfo { Name = "Count", FieldType = FieldType.ShortInteger });
                data.Fields.Add(new FieldInfo { Name = "Tags", IsMultiValue = true });
                data.Templates.Add(Test.Template("Invoice", "Customer", "Amount", "Count"));
                data.Add(new StoreEntry { Parent = 1, Name = "Deals", Type = EntryType.Folder });
                data.Add(new StoreEntry { Parent = 2, Name = "Offer", Type = EntryType.Document, Values = { new StoreValue { Name = "Tags", Values = { "red", "blue" } } } });
            });
        }
    }

    /// <summary>Changes the machine's time zone for its test (the tests run one at a time).</summary>
    public class ClockTokenTests
    {
        /// <summary>In a zone behind UTC, so that the local date and time and the UTC time of day differ.</summary>
        [Fact]
        public void ClockTokensShowTheDateInTheLocalZoneAndTheTimeOfDayInUtcInTheFormatAfterTheSemicolon()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Func<string> expected = () => DateTime.Now.ToString("yyyy-MM-dd|dd.MM.yy HH:mm|") + DateTime.UtcNow.ToString("HH:mm");
                string before = expected();
                string text = new TokenUtility(Test.Context()).SubstituteTokens("%(date;yyyy-MM-dd)|%(datetime;dd.MM.yy HH:mm)|%(time;HH:mm)", true);

                Assert.Contains(text, new[] { before, expected() });
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }

    /// <summary>The entry tokens of the document open in the desktop client stand-in, substituted in the text of the flow.</summary>
    public class TokenSubstitutionTests : StoreTests
    {
        [Fact]
        public void LoadedEntryTokensAreSubstitutedInFlowText()
        {
            FlowContext context;
            Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", "true");
            try
            {
                // The client opens the search's only hit.
                using (new DialogAnswerer())
                    context = Test.Run(Test.Connected(CALDADORBuiltInStep.OpenLFClient, "LFQuery", "{LF:Name=\"Offer\"}"), Test.Step(CALDADORBuiltInStep.LoadEntryTokensCurrentDoc));
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBNEVIO_CLIENT_ENABLED", null);
            }

            Assert.True(context.RunSuccess);
            // The part after ';' picks a value by index or keeps what a regular expression matches.
            Assert.Equal(@"\Deals\Offer: red;blue, blue, r;b",
                new TokenUtility(context).SubstituteTokens("%(LFCEntryToken_Path): %(LFCEntryToken_Field_Tags), %(LFCEntryToken_Field_Tags;#[1]#), %(LFCEntryToken_Field_Tags;#<^.>#)", true));
        }
    }
}
