using System.Diagnostics;
using System.IO;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Whether the scanning program is installed and whether it already runs; both read the
    /// program's path from the scanning registry key.
    /// </summary>
    internal static class SupportScanUtil
    {
        /// <summary>
        /// Full path of the scanning program, under the key of its current version.
        /// </summary>
        private const string ScanAppPathName = "AppPath";

        private static string GetScanAppPath()
        {
            return RegistryUtil.GetScanKeyValue(ScanAppPathName) as string;
        }

        public static bool DetectScanInstalled()
        {
            string path = GetScanAppPath();
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// True when a process of the scanning program's name is running.
        /// </summary>
        public static bool DetectScanRun()
        {
            string path = GetScanAppPath();
            return !string.IsNullOrEmpty(path) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0;
        }
    }
}
