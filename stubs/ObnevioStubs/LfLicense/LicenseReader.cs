// Stand-in for the maker's licence-file reader. It holds no vendor key, so it cannot verify a licence and refuses every one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obnevio.LfLicense
{
    [Flags]
    public enum ValidationErrors
    {
        None = 0,
        SignatureNotVerified = 1
    }

    public enum VersionCheckType
    {
        Major,
        MajorMinor
    }

    public static class LfLicenseReader
    {
        /// <summary>
        /// Reads the "Key=Value" lines of a licence file (ProductID, Version, Serial, Company).
        /// </summary>
        /// <exception cref="InvalidDataException">The file names no product or version.</exception>
        public static ApplicationLicense ReadApplicationLicense(string path)
        {
            Dictionary<string, string> values = File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
            string product, version, serial, company;
            if (!values.TryGetValue("ProductID", out product) || !values.TryGetValue("Version", out version))
                throw new InvalidDataException("Not a licence file: " + path);
            values.TryGetValue("Serial", out serial);
            values.TryGetValue("Company", out company);
            return new ApplicationLicense(new Application(short.Parse(product), Version.Parse(version), serial, company));
        }
    }

    public class ApplicationLicense : IDisposable
    {
        internal ApplicationLicense(params Application[] applications)
        {
            Applications = applications;
        }

        public IList<Application> Applications { get; }

        /// <summary>
        /// A licence is valid only with the maker's signature, which this stand-in has no key to check.
        /// </summary>
        public ValidationErrors Validate(Application application)
        {
            return ValidationErrors.SignatureNotVerified;
        }

        public void Dispose()
        {
        }
    }

    public class Application
    {
        private readonly Version version;

        internal Application(short productId, Version version, string serial, string company)
        {
            ProductID = productId;
            this.version = version;
            Serial = serial;
            Company = company;
        }

        public short ProductID { get; }

        public string Serial { get; }

        public string Company { get; }

        public bool IsMatchingVersion(int major, int minor, VersionCheckType check)
        {
            return version.Major == major && (check == VersionCheckType.Major || version.Minor == minor);
        }
    }
}
