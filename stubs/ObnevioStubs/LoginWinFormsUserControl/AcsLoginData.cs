// Stand-in for the maker's cloud sign-in control: the data a sign-in yields.
using Obnevio.SecurityTokenService;

namespace Obnevio.LoginWinFormsUserControl
{
    public class AcsLoginData
    {
        public string SessionKey { get; set; }

        public string SamlToken { get; set; }

        public AcsServiceEndpoints ServiceEndpoints { get; set; }
    }
}
