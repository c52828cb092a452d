/*
 * Reads and writes the connector's settings in the Windows registry. Reads take one of two paths.
 * Managed Registry calls go to HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER, chosen by
 * RegistryValueLevel. Native calls open HKEY_LOCAL_MACHINE in its 32-bit view; these serve the
 * scanning key and public repository settings in a 64-bit process. Writes go to HKEY_CURRENT_USER
 * and create the key when it is missing. Failed reads return null. GetLog and SetLog use only the
 * NoLog variants, which discard errors without logging.
 */
using Obnevio.Connector.Native;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace Obnevio.Connector.Utils
{
    internal static class RegistryUtil
    {
        private const string CLIENT_PROFILE_REGKEY = "Software\\Obnevio\\Client8\\Profile";
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private const string UseSSL = "UseSSL";
        private const string CaldadorOptionsKey = "Software\\Obnevio\\DranoTro\\Options";
        private const string LogFlagName = "LogFlag";
        private const string LogLevelName = "LogLevel";
        private const string LogPathName = "LogPath";
        private const string LogMaxSizeName = "LogMaxSize";

        private const string LogMaxRollBackupsName = "LogMaxRolls";
        private const string LogMaxDayName = "LogMaxDay";
        private const string LanguageIsoName = "LanguageISO";
        private const string SCAN_REGKEY = "Software\\Obnevio\\Obnevio Scanning 8";
        private const string ScanVersion = "CurrentVersion";
        /// <summary>
        /// Reads one value from HKEY_LOCAL_MACHINE through the 32-bit view in two queries. The
        /// first passes no buffer so lpcbData receives the size; a buffer of that size is then
        /// allocated and filled. Only string, DWORD and QWORD values become a string, int or long.
        /// Any other type, a missing key or value, or a failed query yields null.
        /// </summary>
        private static object GetPrivateRegistryKeyValueWOW64_32(string keyPath, string valueName)
        {
            UIntPtr hkeyResult = UIntPtr.Zero;
            IntPtr value = IntPtr.Zero;
            try
            {
                // A zero result is taken as success. Any other result falls through to the final
                // return null.
                if (Methods.RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0,
                RegSAM.QueryValue | RegSAM.WOW64_32Key,
                out hkeyResult) == 0)
                {
                    RegistryValueKind lpType = RegistryValueKind.Unknown;
                    int lpcbData = 0;
                    Methods.RegQueryValueEx(hkeyResult, valueName, 0, ref lpType, IntPtr.Zero, ref lpcbData);
                    if (lpcbData == 0)
                        return null;

                    value = Marshal.AllocHGlobal(lpcbData);
                    int ret = Methods.RegQueryValueEx(hkeyResult, valueName, 0, ref lpType, value, ref lpcbData);
                    if (ret != 0)
                        return null;

                    switch (lpType)
                    {
                        case RegistryValueKind.String:
                            // The buffer is read as ANSI text up to its first null byte.
                            return Marshal.PtrToStringAnsi(value);
                        case RegistryValueKind.DWord:
                            return Marshal.ReadInt32(value);
                        case RegistryValueKind.QWord:
                            return Marshal.ReadInt64(value);
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper LOG = LogWrapper.GetLogger("Svc.RegistryUtil");
                LOG.Error("error", ex);
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so the key handle is
                // closed and the unmanaged buffer freed.
                if (hkeyResult != UIntPtr.Zero)
                    Methods.RegCloseKey(hkeyResult);
                if (value != IntPtr.Zero)
                    Marshal.FreeHGlobal(value);
            }

            return null;
        }

        private static object GetPrivateProfileKeyValueWOW64_32(string keyName, string valueName)
        {
            string keyPath = CLIENT_PROFILE_REGKEY + "\\" + keyName;
            return GetPrivateRegistryKeyValueWOW64_32(keyPath, valueName);
        }

        /// <summary>
        /// Public opens the path under HKEY_LOCAL_MACHINE, and any other level under
        /// HKEY_CURRENT_USER, read-only. Returns null when the key or value is absent, or when an
        /// exception occurs; the exception is logged under "Svc.RegistryUtil".
        /// </summary>
        public static object GetRegistryKeyValue(string keyPath, string valueName, RegistryValueLevel level)
        {
            RegistryKey regKey = null;
            try
            {
                switch (level)
                {
                    case RegistryValueLevel.Public:
                        regKey = Registry.LocalMachine.OpenSubKey(keyPath);
                        break;
                    default:
                        regKey = Registry.CurrentUser.OpenSubKey(keyPath);
                        break;
                }

                if (regKey != null)
                    return regKey.GetValue(valueName);
            }
            catch (Exception ex)
            {
                LogWrapper LOG = LogWrapper.GetLogger("Svc.RegistryUtil");
                LOG.Error("error", ex);
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetRegistryKeyValue, but exceptions are discarded without logging.
        /// </summary>
        public static object GetRegistryKeyValueNoLog(string keyPath, string valueName, RegistryValueLevel level)
        {
            RegistryKey regKey = null;
            try
            {
                switch (level)
                {
                    case RegistryValueLevel.Public:
                        regKey = Registry.LocalMachine.OpenSubKey(keyPath);
                        break;
                    default:
                        regKey = Registry.CurrentUser.OpenSubKey(keyPath);
                        break;
                }

                if (regKey != null)
                    return regKey.GetValue(valueName);
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Opens the HKEY_CURRENT_USER key for writing, creating it and any missing parents when
        /// absent, and stores value as a string. Errors are logged and not rethrown.
        /// </summary>
        public static void SetRegistryKeyValue(string keyPath, string valueName, string value)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (regKey == null)
                    regKey = Registry.CurrentUser.CreateSubKey(keyPath);

                if (regKey != null)
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                LogWrapper LOG = LogWrapper.GetLogger("Svc.RegistryUtil");
                LOG.Error("error", ex);
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }
        }

        /// <summary>
        /// Same write as SetRegistryKeyValue with errors discarded. SetLog writes through it.
        /// </summary>
        public static void SetRegistryKeyValueNoLog(string keyPath, string valueName, string value)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (regKey == null)
                    regKey = Registry.CurrentUser.CreateSubKey(keyPath);

                if (regKey != null)
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }
        }

        /// <summary>
        /// Reads from a subkey of the client profile key. For example, keyName "Options" gives
        /// "Software\Obnevio\Client8\Profile\Options".
        /// </summary>
        public static object GetProfileKeyValue(string keyName, string valueName, RegistryValueLevel level)
        {
            string keyPath = CLIENT_PROFILE_REGKEY + "\\" + keyName;
            return GetRegistryKeyValue(keyPath, valueName, level);
        }

        /// <summary>
        /// Two-step lookup in the 32-bit view. CurrentVersion under the scanning key names a
        /// subkey, and valueName is read from that subkey. A CurrentVersion of "X", or the DWORD 5,
        /// gives the path "...\Obnevio Scanning 8\X" or "...\5". Returns null when CurrentVersion
        /// is missing.
        /// </summary>
        public static object GetScanKeyValue(string valueName)
        {
            object value = null;
            object scanVersion = GetPrivateRegistryKeyValueWOW64_32(SCAN_REGKEY, ScanVersion);
            if (scanVersion != null)
            {
                string path = string.Format("{0}\\{1}", SCAN_REGKEY, scanVersion);
                value = GetPrivateRegistryKeyValueWOW64_32(path, valueName);
            }
            return value;
        }

        public static string GetProfileOptionsValueString(string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string optionsKeyName = "Options";
            // The as cast yields null for values that are not strings, such as a DWORD.
            string valueString = GetProfileKeyValue(optionsKeyName, valueName, level) as string;
            return valueString;
        }

        /// <summary>
        /// return source:
        /// string:  RepoNameSettings\UseSSL
        /// int:  RepoNameSettings\UseSSL
        /// </summary>
        public static string GetProfileSettingsValueString(string repoName, string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            // Settings live in a subkey named after the repository: repoName "Main" gives
            // "MainSettings". In a 64-bit process (IntPtr.Size is 8), a Public read uses the
            // 32-bit view of HKEY_LOCAL_MACHINE; other reads go through the managed Registry API.
            string settingKeyName = string.Format("{0}Settings", repoName);
            if (IntPtr.Size == 8 && level == RegistryValueLevel.Public)
                return GetPrivateProfileKeyValueWOW64_32(settingKeyName, valueName) as string;
            else
                return GetProfileKeyValue(settingKeyName, valueName, level) as string;
        }

        public static int? GetProfileSettingsValueInt(string repoName, string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string settingKeyName = string.Format("{0}Settings", repoName);
            // A DWORD comes back as a boxed int and converts. A QWORD is a boxed long, and a
            // string is not an int, so as int? gives null for both.
            if (IntPtr.Size == 8 && level == RegistryValueLevel.Public)
                return GetPrivateProfileKeyValueWOW64_32(settingKeyName, valueName) as int?;
            else
                return GetProfileKeyValue(settingKeyName, valueName, level) as int?;
        }

        /// <summary>
        /// UseSSL may be stored as a string or as a number. A non-empty string is true only for
        /// "1", "y" or "yes" in any case, so "true" reads as false. If the string read is null or
        /// empty, the value is read again as an int, and any non-zero number is true. hasValue is
        /// false, and false is returned, only when neither read finds a value.
        /// </summary>
        public static bool GetUseSSL(string repoName, ref bool hasValue, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string useSSLString = GetProfileSettingsValueString(repoName, UseSSL, level);
            if (string.IsNullOrEmpty(useSSLString))
            {
                int? useSSLInt = GetProfileSettingsValueInt(repoName, UseSSL, level);
                if (!useSSLInt.HasValue)
                {
                    hasValue = false;
                    return hasValue;
                }
                else
                {
                    hasValue = true;
                    return useSSLInt.Value != 0;
                }
            }
            else
            {
                hasValue = true;
                return (string.Equals(useSSLString, "1", StringComparison.InvariantCultureIgnoreCase) ||
                  string.Equals(useSSLString, "y", StringComparison.InvariantCultureIgnoreCase) ||
                  string.Equals(useSSLString, "yes", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Fills the logging settings from the options key under HKEY_CURRENT_USER. It starts from
        /// defaults: disabled, Debug, 10 * 1024 * 1024 = 10485760 bytes, roll backups -1 and 7
        /// days. Each registry value replaces its default only when it is present with the expected
        /// type.
        /// </summary>
        public static void GetLog(out bool enableLog, out LogLevel logLevel, out string logPath, out long logMaxSize, out int logMaxRollBackups, out int logMaxDay)
        {
            enableLog = false;
            logLevel = LogLevel.Debug;
            logPath = String.Empty;
            logMaxSize = 10 * 1024 * 1024;
            logMaxRollBackups = -1;
            logMaxDay = 7;
            string logFlagStr = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogFlagName, RegistryValueLevel.Private) as string;
            // Logging is on only for "y", "yes", "t" or "true" in any case. A missing or
            // non-string LogFlag leaves it off.
            enableLog = (string.Equals(logFlagStr, "y", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(logFlagStr, "yes", StringComparison.InvariantCultureIgnoreCase) ||
                 string.Equals(logFlagStr, "t", StringComparison.InvariantCultureIgnoreCase) ||
                 string.Equals(logFlagStr, "true", StringComparison.InvariantCultureIgnoreCase));

            string logLevelStr = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogLevelName, RegistryValueLevel.Private) as string;
            // Names match regardless of case. When parsing fails, TryParse sets logLevel to
            // default(LogLevel) rather than keeping the value assigned above.
            if (!string.IsNullOrEmpty(logLevelStr))
                Enum.TryParse(logLevelStr, true, out logLevel);

            logPath = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogPathName, RegistryValueLevel.Private) as string;
            // A missing path, or one that IOUtil.IsPathValid rejects, falls back to a "logs"
            // folder under IOUtil.GetPersonalAppDataFolder().
            if (string.IsNullOrEmpty(logPath) || !IOUtil.IsPathValid(logPath))
                logPath = System.IO.Path.Combine(Utils.IOUtil.GetPersonalAppDataFolder(), "logs");

            // The folder is created only when logging is enabled.
            if (enableLog && !System.IO.Directory.Exists(logPath))
                System.IO.Directory.CreateDirectory(logPath);

            // LogMaxSize is stored in megabytes as a DWORD: 20 becomes 20 * 1024 * 1024 = 20971520
            // bytes.
            int? logMaxSizeMB = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxSizeName, RegistryValueLevel.Private) as int?;
            if (logMaxSizeMB.HasValue)
                logMaxSize = 1024 * 1024 * logMaxSizeMB.Value;

            int? logMaxRollBackupsMB = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxRollBackupsName, RegistryValueLevel.Private) as int?;
            if (logMaxRollBackupsMB.HasValue)
                logMaxRollBackups = logMaxRollBackupsMB.Value;

            int? logMaxDayMB = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxDayName, RegistryValueLevel.Private) as int?;
            if (logMaxDayMB.HasValue)
                logMaxDay = logMaxDayMB.Value;
        }

        /// <summary>
        /// Reads a string from the options key. Public reads HKEY_LOCAL_MACHINE and other levels
        /// read HKEY_CURRENT_USER; errors are logged.
        /// </summary>
        public static string GetCaldadorOptionsValueString(string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string valueString = GetRegistryKeyValue(CaldadorOptionsKey, valueName, level) as string;
            return valueString;
        }

        /// <summary>
        /// Writes a string to the options key under HKEY_CURRENT_USER, creating the key if needed.
        /// Errors are discarded.
        /// </summary>
        public static void SetCaldadorOptionsValueString(string valueName, string value)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.OpenSubKey(CaldadorOptionsKey, true);
                if (regKey == null)
                    regKey = Registry.CurrentUser.CreateSubKey(CaldadorOptionsKey);

                if (regKey != null)
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                    regKey.Dispose();
            }
        }

        /// <summary>
        /// Stores the flag as "yes" or "no", which GetLog reads as enabled or disabled, and always
        /// sets the level to Debug. The log folder is created even when logging is being turned
        /// off.
        /// </summary>
        public static void SetLog(bool enableLog, string logPath)
        {
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogFlagName, enableLog ? "yes" : "no");
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogLevelName, LogLevel.Debug.ToString());
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogPathName, logPath);

            if (!System.IO.Directory.Exists(logPath))
                System.IO.Directory.CreateDirectory(logPath);
        }
    }
}
