using Obnevio.Connector.Utils;
using System.Reflection;
using System.Windows;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// The program's version and licence: the licensed company and serial, or that the program is
    /// not licensed.
    /// </summary>
    internal partial class AboutWindow : Window
    {
        /// <param name="license">The licence the program read at start.</param>
        public AboutWindow(LicenseUtil license)
        {
            InitializeComponent();
            lbVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lbLicense.Content = license.Validated ? license.Company : LFCSR.GetString("STR_UNLICENSED");
            lbSerial.Content = license.Serial;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
