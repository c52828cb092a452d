namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Class that can parse a server name and optional port, which may be specified as "localhost:8080"
    /// </summary>
    class LfServerName
    {
        /// <summary>
        /// The server name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The port number
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// "host:8080" gives Name "host" and Port 8080. Several colons count only when the last one
        /// follows a "]", as in a bracketed address plus ":443". Otherwise the whole string is the
        /// name and Port is 0. A non-numeric port still cuts the name but leaves Port 0.
        /// </summary>
        public void GetServerAndPort(string server)
        {
            Name = server;
            Port = 0;
            if (!string.IsNullOrEmpty(server))
            {
                int colonPos = server.LastIndexOf(':');

                // If there is a colon in the server name (and it's not an IPv6 address or something)
                // then the part after the colon is the port.
                if (colonPos != -1)
                {
                    int closeBracketLocation = server.IndexOf(']');
                    if (server.IndexOf(':') == colonPos || (closeBracketLocation != -1 && closeBracketLocation < colonPos))
                    {
                        Name = server.Substring(0, colonPos);
                        if (int.TryParse(server.Substring(colonPos + 1), out int port))
                            Port = port;
                    }
                }
            }
        }
    }
}
