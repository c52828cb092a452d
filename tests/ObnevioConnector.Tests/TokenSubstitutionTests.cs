using System;
using System.Collections.Generic;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// A store in a temp folder: the Windows account (Windows sign-in), fields, the Invoice template,
    /// folder \Deals (Amount, Due) and document \Deals\Offer (Tags).
    /// </summary>
    public abstract class StoreTests : TempFolderTests
    {
        protected StoreTests()
        {
            Test.SeedStore(Dir, data =>
            {
                data.Users.Add(Test.WindowsUser(FeatureRights.CreateEntries));
                data.Fields.Add(new FieldInfo { Name = "Customer" });
                data.Fields.Add(new FieldInfo { Name = "Amount", FieldType = FieldType.Number });
                data.Fields.Add(new FieldInfo { Name = "Count", FieldType = FieldType.ShortInteger });
                data.Fields.Add(new FieldInfo { Name = "Due", FieldType = FieldType.Date });
                data.Fields.Add(new FieldInfo { Name = "Tags", IsMultiValue = true });
                data.Templates.Add(Test.Template("Invoice", "Customer", "Amount", "Count"));
                data.Add(new StoreEntry { Parent = 1, Name = "Deals", Type = EntryType.Folder, Values = { new StoreValue { Name = "Amount", Values = { "12345.678" } }, new StoreValue { Name = "Due", Values = { "2026-03-01" } } } });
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

    /// <summary>LFCTokenSubstituter on the fields of an entry: with the entry's context, and as loaded entry tokens of a flow.</summary>
    public class TokenSubstitutionTests : StoreTests
    {
        [Fact]
        public void FieldTokensOfAnEntryAreFormattedByFieldType()
        {
            using (Session session = Test.LogIn())
            using (EntryInfo offer = Entry.GetEntryInfo(3, session))
            using (var locale = new LFOfflineLocale("en_US", ""))
            {
                var substituter = new LFCTokenSubstituter();
                substituter.RegisterSystemTokens();
                string text = substituter.SubstituteTokens("%(name) in %(parentname): %(parent:Amount;#,##0.00) / %(parent:Amount) due %(parent:Due;dd.MM.yyyy)",
                    LFCTokenSubstituter.GetDefaultContext(offer), locale);

                Assert.Equal("Offer in Deals: 12,345.68 / 12345.678 due 01.03.2026", text);
            }
        }

        [Fact]
        public void LoadedEntryTokensAreSubstitutedInFlowText()
        {
            FlowContext context = Test.Context();
            using (Session session = Test.LogIn())
            using (EntryInfo offer = Entry.GetEntryInfo(3, session))
            {
                // As LoadEntryTokensCurrentDoc loads them.
                var resolver = new SessionEntryTokenResolver();
                resolver.ResetEntry(offer);
                var tokens = new List<LFCTokenValue>(resolver.GetSystemTokens());
                tokens.AddRange(resolver.GetFieldTokens());
                foreach (LFCTokenValue token in tokens)
                    context.AddOrUpdateToken(token.Name, token);
            }

            // The part after ';' picks a value by index or keeps what a regular expression matches.
            Assert.Equal(@"\Deals\Offer: red;blue, blue, r;b",
                new TokenUtility(context).SubstituteTokens("%(LFCEntryToken_Path): %(LFCEntryToken_Field_Tags), %(LFCEntryToken_Field_Tags;#[1]#), %(LFCEntryToken_Field_Tags;#<^.>#)", true));
        }
    }
}
