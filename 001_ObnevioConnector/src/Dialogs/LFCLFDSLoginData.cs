namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// A directory-server sign-in: the token service it came from and the SAML token the
    /// repository accepts.
    /// </summary>
    internal class LFCLFDSLoginData
    {
        public string LFDSEndpoint { get; set; }

        public string SamlToken { get; set; }

        /// <summary>
        /// The repository the token was used for; null for a sign-in not yet used.
        /// </summary>
        public string Repository { get; set; }
    }
}
