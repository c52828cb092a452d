// Stand-in for the maker's account (security token) service: the endpoints a cloud sign-in returns.
using System;
using System.Collections.Generic;

namespace Obnevio.SecurityTokenService
{
    public class ServiceEndpoint
    {
        public Uri Uri { get; set; }

        public string DisplayName { get; set; }
    }

    public class AcsServiceEndpoints
    {
        public IEnumerable<ServiceEndpoint> LfsEndpoints { get; set; }

        public Uri AcsEndpoint { get; set; }
    }
}
