/*
 * Opens a search URL built from a format template and a token-substituted query. The constructor
 * copies step attributes into properties and requires Url. Execute substitutes tokens into Query,
 * escapes the result, places it into the template, and passes the URL to Process.Start.
 */
using Obnevio.Connector.Lib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System;
using Url = System.Uri;

namespace Obnevio.Connector.Service
{
    class OpenWAUrl : IWork
    {
        public string Url { get; private set; }
        public string Query { get; private set; }
        public string WAUrl { get; private set; }
        public string Repository { get; private set; }
        public bool WindowsAuth { get; private set; }
        public int? Timeout { get; private set; }

        /// <summary>
        /// WindowsAuth and Timeout go through Convert, so an attribute that is not a boolean or an
        /// integer throws at construction. When the attributes are missing, these properties are
        /// set to false and null.
        /// </summary>
        public OpenWAUrl(CALDADORStepDef step)
        {
            CALDADORAttributeDef lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.Url);
            if (lfUrl == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WAUrlNotConfigured);
            this.Url = lfUrl.Value;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.LFQuery);
            if (lfUrl != null)
                this.Query = lfUrl.Value;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.WebAccessUrl);
            if (lfUrl != null)
                this.WAUrl = lfUrl.Value;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.LFRepository);
            if (lfUrl != null)
                this.Repository = lfUrl.Value;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.WindowsAuth);
            if (lfUrl != null)
                this.WindowsAuth = Convert.ToBoolean(lfUrl.Value);
            else
                this.WindowsAuth = false;
            lfUrl = step.Attributes.Find(r => r.Name == BuiltInConstant.TimeOut);
            if (lfUrl != null)
                this.Timeout = Convert.ToInt32(lfUrl.Value);
            else
                this.Timeout = null;
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_OPENING_WA; }
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWAUrl");
        public bool Execute(FlowContext context)
        {
            log.Info("start");
            TokenUtility token = new TokenUtility(context, enableEscape: true);
            //ignore the invalid token
            string query = token.SubstituteTokens(Query, true);

            //url encode the query string so it's acceptable
            query = Uri.EscapeDataString(query);

            // Url is a composite format string whose {0} receives the escaped query, so a template
            // ending in ?q={0} with query a b yields ?q=a%20b. Any other literal brace in the
            // template must be doubled. Escaping after substitution keeps characters such as & in
            // token values from splitting the query.
            string url = string.Format(this.Url, query);

            System.Diagnostics.Process.Start(url);
            log.Info("end");
            return true;
        }
    }
}
