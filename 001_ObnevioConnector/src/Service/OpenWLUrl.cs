/*
 * Opens a URL formed by appending a token-substituted, escaped search command to the configured
 * Url. The Url attribute is required at construction, and Query is optional.
 */
using Obnevio.Connector.Lib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System;
using Url = System.Uri;

namespace Obnevio.Connector.Service
{
    class OpenWLUrl : IWork
    {
        public string Url { get; private set; }
        public string Query { get; private set; }

        public OpenWLUrl(CALDADORStepDef step)
        {
            CALDADORAttributeDef lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.Url);
            if (lfUrl == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WLUrlNotConfigured);
            this.Url = lfUrl.Value;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.LFQuery);
            if (lfUrl != null)
                this.Query = lfUrl.Value;
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_OPENING_WL; }
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWLUrl");

        public bool Execute(FlowContext context)
        {
            log.Info("start");
            TokenUtility token = new TokenUtility(context, enableEscape: true);
            //ignore the invalid token
            string query = token.SubstituteTokens(Query, true);

            query = Uri.EscapeDataString(query);
            // The query is appended with a leading &, so Url is expected to already carry a query
            // string. For example, a query of x&y is sent as searchcommand=x%26y.
            string url = string.Format("{0}&searchcommand={1}", Url, query);
            System.Diagnostics.Process.Start(url);
            log.Info("end");
            return true;
        }
    }
}
