/*
 * Looks for exactly one .licx file next to the running executable and reads it. The license is
 * accepted only if its first application entry has product id 75, passes validation, and matches
 * either major version 11 or version 10.3. On success CheckLicense stores the serial and company
 * and sets the flag that Validated exposes. Failures are logged rather than thrown. CheckLicense
 * must run before the three properties carry values.
 */
namespace Obnevio.Connector.Utils
{
    using System.Diagnostics;
    using System.IO;
    using Obnevio.LfLicense;

    internal class LicenseUtil
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.LicenseCheck");

        private const short ConnectorProductId = 75;

        private string _serial;
        private string _company;
        private bool _validate;
        private ApplicationLicense _lic;

        public LicenseUtil()
        {
            _lic = null;
            _validate = false;
        }

        public void CheckLicense()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName;

            // The path comes from the process's main module, so this is the host executable's
            // folder, which may not be this assembly's folder.
            FileInfo[] files = Directory.GetParent(path).GetFiles("*.licx");

            if (files.Length == 0)
            {
                log.Error("Do not have a license file(.licx). ");
            }
            else if (files.Length > 1)
            {
                log.ErrorFormat("There are {0} license files(.licx). Only one license file is allowed.", files.Length);
            }
            else
            {
                try
                {
                    _lic = LfLicenseReader.ReadApplicationLicense(files[0].FullName);
                    try
                    {
                        // Only the first application entry is checked. An empty list throws here,
                        // and the outer catch logs it.
                        Obnevio.LfLicense.Application app = _lic.Applications[0];

                        if (app.ProductID != ConnectorProductId)
                        {
                            log.ErrorFormat("This is not a license for Obnevio Connector. Current license is for {0}.", app.ProductID);
                        }
                        else if (_lic.Validate(app) != ValidationErrors.None)
                        {
                            log.ErrorFormat("This is not a valid license for Obnevio Connector. {0}", _lic.Validate(app).ToString());
                        }
                        else if (!app.IsMatchingVersion(11, 0, VersionCheckType.Major) && !app.IsMatchingVersion(10, 3, VersionCheckType.MajorMinor))
                        {
                            log.Error("This is not a valid license for current version of Obnevio Connector.");
                        }
                        else
                        {
                            log.Info("Obnevio Connector is licensed.");
                            _serial = app.Serial;
                            _company = app.Company;
                            _validate = true;
                        }
                    }
                    finally
                    {
                        // The license is disposed once it has been read, whatever the checks
                        // decided, so only the copied serial, company and flag outlive this
                        // method.
                        _lic?.Dispose();
                    }
                }
                catch (System.Exception ex)
                {
                    // Reached for any exception from reading, indexing, validating or disposing,
                    // and it always leaves Validated false.
                    _validate = false;
                    log.Error("Error occurred when checking license file: ", ex);
                }
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
        }


        public string Company
        {
            get
            {
                return _company;
            }
        }


        public bool Validated
        {
            get
            {
                return _validate;
            }
        }

    }
}
