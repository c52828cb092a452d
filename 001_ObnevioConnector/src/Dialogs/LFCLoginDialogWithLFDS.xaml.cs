using System.Windows;
using Obnevio.SecurityTokenService;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Signs in to the directory server's token service (sts) for the realm; OK closes with true
    /// only when it gave a token, which goes into the login data with the service's address.
    /// </summary>
    internal partial class LFCLoginDialogWithLFDS : Window
    {
        private readonly LFCLFDSLoginData _loginData;
        private readonly string _sts;
        private readonly string _realm;

        public LFCLoginDialogWithLFDS(LFCLFDSLoginData loginData, string sts, string realm)
        {
            InitializeComponent();
            _loginData = loginData;
            _sts = sts;
            _realm = realm;
            server.Text = sts;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string token = SignInService.RequestToken(_sts, _realm, userBox.Text, passwordBox.Password);
            if (token == null)
            {
                description.Text = LocalResources.LFCDialogRes.Error_Failed_Sign_In_LFDS;
                return;
            }
            _loginData.SamlToken = token;
            _loginData.LFDSEndpoint = _sts;
            DialogResult = true;
        }
    }
}
