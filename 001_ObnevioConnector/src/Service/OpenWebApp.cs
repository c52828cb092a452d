/*
 * Workflow step that opens a configured web address. The constructor reads the URL and an optional
 * encode flag from the step definition. Execute substitutes tokens into the URL, normalizes it
 * with FormatURL and hands the result to Process.Start.
 */
using System;
using System.Text;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System.Diagnostics;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// opens a Obnevio.WebAccess.WebApp
    /// </summary>
    internal class OpenWebApp : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWebApp");

        public string WebUrl
        {
            get;
            private set;
        }

        public bool EnableEncodeUrl 
        {
            get;
            private set;
        }

        /// <summary>
        /// A missing WebUrl attribute fails construction with UrlNotConfigured. EnableEncodeUrl is
        /// false when the attribute is absent or when bool.TryParse rejects its text, since
        /// TryParse then outputs false.
        /// </summary>
        public OpenWebApp(CALDADORStepDef step)
        {
            CALDADORAttributeDef attr = step.Attributes.Find(r => r.Name == BuiltInConstant.WebUrl);
            if (attr == null)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.UrlNotConfigured);
            }
            this.WebUrl = attr.Value;

            attr = step.Attributes.Find(r => r.Name == BuiltInConstant.EnableEncodeUrl);
            if (attr == null)
            {
                this.EnableEncodeUrl = false;
            }
            else
            {
                bool value = false;
                bool.TryParse(attr.Value, out value);
                this.EnableEncodeUrl = value;
            }
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_OPENING_WEBAPP; }
        }

        public bool Execute(FlowContext context)
        {
            log.Info("start");

            TokenUtility tokenUtility = new TokenUtility(context, false);

            // The encode flag chooses between the two token substitution helpers; either way the
            // result goes through FormatURL before use.
            string finalUrl = (this.EnableEncodeUrl) ?
                TokenStringUtil.EncodeTokenUrl(this.WebUrl, tokenUtility) : tokenUtility.SubstituteTokens(this.WebUrl, true);

            finalUrl = FormatURL(finalUrl);

            // * start the web app process
            try
            {
                Process.Start(finalUrl);
            }
            catch (Exception ex)
            {
                // Any failure to start is rethrown as FailToOpenUrl, carrying only the message of
                // the original exception.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToOpenUrl, ex.Message);
            }

            log.Info("end");
            return true;
        }

        /// <summary>
        /// Trims leading slashes and spaces and adds "http://" when the address has no scheme.
        /// </summary>
        private static string FormatURL(string address)
        {
            if (address == null)
                return null;
            // The scheme test needs word characters followed by :// at the start, in any letter
            // case.
            System.Text.RegularExpressions.Regex gregex = new System.Text.RegularExpressions.Regex(@"^(?<prefix>\w+://)",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            StringBuilder sb = new StringBuilder(64);
            sb.Append(address.TrimStart(new char[] { '/' }).TrimStart(new char[] { ' ' }));

            System.Text.RegularExpressions.Match m = gregex.Match(sb.ToString());
            if (!m.Success)
                sb.Insert(0, "http://");
            return sb.ToString();
        }
    }
}
