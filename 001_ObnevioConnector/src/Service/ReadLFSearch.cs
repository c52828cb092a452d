/*
 * Reads search hits into tokens. The constructor takes the query and timeout from the step's
 * attributes. Execute opens a session, substitutes tokens into the query, runs it, then walks
 * every hit once per element. A system column is read straight from the listing, while a field
 * column loads each hit's entry and reads the field, flattening multi-value arrays.
 */
using System;
using System.Collections.Generic;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Runs the step's query and puts, for each element, one column of the hits (a system column
    /// or a field) into the element's token, one value per hit (each value of a multi-value field).
    /// </summary>
    internal class ReadLFSearch : BusinessProcessWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ReadLFSearch");
        private readonly LFCStepDef _stepDef;

        public ReadLFSearch(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
            Query = WorkflowStarter.Attribute(stepDef, BuiltInConstant.LFQuery);
            // A missing timeout attribute converts to 0, while a non-numeric one throws here, at
            // construction.
            Timeout = Convert.ToInt32(WorkflowStarter.Attribute(stepDef, BuiltInConstant.TimeOut));
        }

        public string Query { get; private set; }

        public int Timeout { get; private set; }

        public override string WorkName => string.Empty;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            Session session;
            // Without a session the work reports failure and no search is run.
            if (!TryGetSession(context, out session, out _, out _))
                return false;
            using (session)
            using (Search search = new Search(session, new TokenUtility(context, true).SubstituteTokens(Query, true)))
            using (SearchResultListing listing = SearchWithRA(session, context, search, Timeout))
            {
                foreach (LFCElementDef element in _stepDef.Elements)
                {
                    string column = Attribute(element, BuiltInConstant.LFColumnName);
                    string token = Attribute(element, BuiltInConstant.Token);
                    // An element lacking a column or a token is skipped and leaves its token
                    // unchanged.
                    if (string.IsNullOrEmpty(column) || string.IsNullOrEmpty(token))
                        continue;
                    LFCTokenValue value = new LFCTokenValue { Name = token, Type = LFCTokenType.String };
                    bool isField = StringUtils.GetBooleanValue(Attribute(element, BuiltInConstant.IsFieldColumn), false);
                    // The column name is parsed case-insensitively, and a name that is not a
                    // SystemColumn throws.
                    SystemColumn systemColumn = isField ? default(SystemColumn) : (SystemColumn)Enum.Parse(typeof(SystemColumn), column, true);
                    // Listing rows are numbered from 1 to RowsCount inclusive.
                    for (int row = 1; row <= listing.RowsCount; row++)
                    {
                        if (!isField)
                        {
                            value.Value.Add(listing.GetDatumAsString(row, systemColumn));
                            continue;
                        }
                        using (EntryInfo entry = Entry.GetEntryInfo((int)listing.GetDatum(row, SystemColumn.EntryId), session))
                        {
                            object data = entry.GetFieldValue(column);
                            // A multi-value field comes back as an object array. Values {"A","B"}
                            // add two strings, and a single value adds one.
                            foreach (object item in data as object[] ?? new[] { data })
                                value.Value.Add(Convert.ToString(item));
                        }
                    }
                    // With no hits the token is still set, holding no values.
                    context.AddOrUpdateToken(token, value);
                }
            }
            log.Info("end");
            return true;
        }

        private static string Attribute(LFCElementDef element, string name)
        {
            LFCAttributeDef attribute = element.Attributes.Find(a => a.Name == name);
            return attribute == null ? null : attribute.Value;
        }
    }
}
