/*
 * Reads and writes the program's registry settings: profile options and per-repository settings,
 * scanning settings, the UseSSL flag, and the logging options that LogWrapper.Initialize reads
 * through GetLog. Managed reads go to HKEY_LOCAL_MACHINE for the Public level and to
 * HKEY_CURRENT_USER otherwise, while every write goes to HKEY_CURRENT_USER and creates the key if
 * needed. A native path through RegOpenKeyEx reads the 32-bit view of HKEY_LOCAL_MACHINE. It
 * serves scanning values and, in a 64-bit process, Public repository settings. GetLog and SetLog
 * use the NoLog variants, which drop errors unlogged; GetLog runs inside LogWrapper.Initialize,
 * before the logger is configured.
 */
using Obnevio.Connector.Native;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using static Obnevio.Connector.Native.Methods;

namespace Obnevio.Connector.Utils
{
    internal static class RegistryUtil
    {
        /// <summary>
        /// Predefined Win32 handle for HKEY_LOCAL_MACHINE, passed as the root key to RegOpenKeyEx
        /// in the native read path.
        /// </summary>
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = new(0x80000002u);

        private const string CLIENT_PROFILE_REGKEY = @"Software\Obnevio\Client8\Profile";

        private const string UseSSL = "UseSSL";

        private const string CaldadorOptionsKey = @"Software\Obnevio\LFConnector\Options";
        private const string LogFlagName = "LogFlag";
        private const string LogLevelName = "LogLevel";
        private const string LogPathName = "LogPath";
        private const string LogMaxSizeName = "LogMaxSize";
        private const string LogMaxRollBackupsName = "LogMaxRolls";

        private const string LogMaxDayName = "LogMaxDay";

        private const string LanguageIsoName = "LanguageISO";

        private const string SCAN_REGKEY = @"Software\Obnevio\Obnevio Scanning 8";
        private const string ScanVersion = "CurrentVersion";

        private static object? GetPrivateRegistryKeyValueWOW64_32(string keyPath, string valueName)
        {
            UIntPtr regKeyHandle = UIntPtr.Zero;
            IntPtr valueBuffer = IntPtr.Zero;
            try
            {
                // RegOpenKeyEx returns 0 on success. The WOW64_32Key flag makes a 64-bit process
                // read the 32-bit registry view, and any other result falls through to the null at
                // the end.
                if (Methods.RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, RegSAM.QueryValue | RegSAM.WOW64_32Key, out regKeyHandle) == 0)
                {
                    RegistryValueKind kind = RegistryValueKind.Unknown;
                    int dataLength = 0; // size in bytes
                    // The first call passes no buffer and only learns the value's size in bytes
                    // and its kind; the second call fills a buffer of exactly that size.
                    Methods.RegQueryValueEx(regKeyHandle, valueName, 0, ref kind, IntPtr.Zero, ref dataLength);

                    // A missing value leaves the size at 0. Returning here still runs the finally
                    // block, so the key handle is closed.
                    if (dataLength == 0) return null;
                    valueBuffer = Marshal.AllocHGlobal(dataLength);
                    if (Methods.RegQueryValueEx(regKeyHandle, valueName, 0, ref kind, valueBuffer, ref dataLength) != 0)
                        return null;

                    // Only string, DWORD and QWORD values are converted, to string, int and long;
                    // binary, multi-string and other kinds give null.
                    switch (kind)
                    {
                        case RegistryValueKind.String:
                            return Marshal.PtrToStringAnsi(valueBuffer);
                        case RegistryValueKind.DWord:
                            return Marshal.ReadInt32(valueBuffer);
                        case RegistryValueKind.QWord:
                            return Marshal.ReadInt64(valueBuffer);
                        default:
                            return null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.GetLogger("Svc.RegistryUtil").Error("error", ex);
            }
            finally
            {
                // Both releases sit in finally, so every early return and every caught exception
                // still closes the key and frees the unmanaged buffer.
                if (regKeyHandle != UIntPtr.Zero)
                {
                    Methods.RegCloseKey(regKeyHandle);
                }

                if (valueBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(valueBuffer);
                }
            }

            return null;
        }

        private static object? GetPrivateProfileKeyValueWOW64_32(string keyName, string valueName)
        {
            return GetPrivateRegistryKeyValueWOW64_32(CLIENT_PROFILE_REGKEY + "\\" + keyName, valueName);
        }

        public static object? GetRegistryKeyValue(string keyPath, string valueName, RegistryValueLevel level)
        {
            RegistryKey? regKey = null;

            try
            {
                // Public reads HKEY_LOCAL_MACHINE and any other level reads HKEY_CURRENT_USER. A
                // missing key or value gives null, and an exception is logged and also gives null.
                if (level == RegistryValueLevel.Public)
                {
                    regKey = Registry.LocalMachine.OpenSubKey(keyPath);
                }
                else
                {
                    regKey = Registry.CurrentUser.OpenSubKey(keyPath);
                }

                if (regKey != null)
                {
                    return regKey.GetValue(valueName, null);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.GetLogger("Svc.RegistryUtil").Error("error", ex);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetRegistryKeyValue, but errors are dropped, so reading settings here
        /// never calls into LogWrapper.
        /// </summary>
        public static object? GetRegistryKeyValueNoLog(string keyPath, string valueName, RegistryValueLevel level)
        {
            RegistryKey? regKey = null;

            try
            {
                if (level == RegistryValueLevel.Public)
                {
                    regKey = Registry.LocalMachine.OpenSubKey(keyPath);
                }
                else
                {
                    regKey = Registry.CurrentUser.OpenSubKey(keyPath);
                }

                if (regKey != null)
                {
                    return regKey.GetValue(valueName, null);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Always writes HKEY_CURRENT_USER as a REG_SZ string. It opens the key writable, or
        /// creates it with any missing parents when it is absent; errors are logged, not thrown.
        /// </summary>
        public static void SetRegistryKeyValue(string keyPath, string valueName, string value)
        {
            RegistryKey? regKey = null;
            try
            {
                // | Level       | Nonexistent Key | Exist Key |
                // ---------------------------------------------
                // | Public      | Error           | Succeed   |
                // | Private     | Succeed         | Succeed   |
                // ---------------------------------------------
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(keyPath);
                }

                if (regKey != null)
                {
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.GetLogger("Svc.RegistryUtil").Error("error", ex);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Same write as SetRegistryKeyValue without logging; SetLog uses it for the logging
        /// options.
        /// </summary>
        public static void SetRegistryKeyValueNoLog(string keyPath, string valueName, string value)
        {
            RegistryKey? regKey = null;
            try
            {
                // | Level       | Nonexistent Key | Exist Key |
                // ---------------------------------------------
                // | Public      | Error           | Succeed   |
                // | Private     | Succeed         | Succeed   |
                // ---------------------------------------------
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(keyPath);
                }

                if (regKey != null)
                {
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        public static object? GetProfileKeyValue(string keyName, string valueName, RegistryValueLevel level)
        {
            // Joins the key name under the client profile key, e.g. "Options" gives the profile
            // key's Options subkey.
            return GetRegistryKeyValue(CLIENT_PROFILE_REGKEY + "\\" + keyName, valueName, level);
        }

        public static object? GetScanKeyValue(string valueName)
        {
            object? scanValue = null;
            // The scanning settings live in a subkey named by the CurrentVersion value, e.g.
            // "...\Obnevio Scanning 8\<version>".
            object? verValue = GetPrivateRegistryKeyValueWOW64_32(SCAN_REGKEY, ScanVersion);
            // If CurrentVersion is missing or of an unsupported kind, no second read happens and
            // null is returned; a DWORD version is written as its decimal digits in the key path.
            if (verValue != null)
            {
                scanValue = GetPrivateRegistryKeyValueWOW64_32(string.Format("{0}\\{1}", SCAN_REGKEY, verValue), valueName);
            }

            return scanValue;
        }

        public static string? GetProfileOptionsValueString(string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            // The as cast turns a stored non-string value, such as a DWORD, into null.
            return GetProfileKeyValue("Options", valueName, level) as string;
        }

        /// <summary>
        /// UseSSL
        /// repoNameSettings
        /// </summary>
        /// <param name="repoName"></param>
        /// <param name="valueName"></param>
        /// <param name="level"></param>
        /// <returns>Value if exist, or null</returns>
        public static string? GetProfileSettingsValueString(string repoName, string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string settingsKeyName = string.Format("{0}Settings", repoName);
            // In a 64-bit process, Public settings come from the 32-bit HKEY_LOCAL_MACHINE view
            // through the native read; in a 32-bit process the managed call already sees that
            // view. Example: repoName "Main" reads the MainSettings subkey of the profile key.
            if (IntPtr.Size == 8 && level == RegistryValueLevel.Public)
            {
                return GetPrivateProfileKeyValueWOW64_32(settingsKeyName, valueName) as string;
            }

            return GetProfileKeyValue(settingsKeyName, valueName, level) as string;
        }

        public static int? GetProfileSettingsValueInt(string repoName, string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string settingsKeyName = string.Format("{0}Settings", repoName);
            if (IntPtr.Size == 8 && level == RegistryValueLevel.Public)
            {
                // The as int? cast gives null for strings and for QWORD values, which come back as
                // long, so only a DWORD counts here.
                return GetPrivateProfileKeyValueWOW64_32(settingsKeyName, valueName) as int?;
            }

            return GetProfileKeyValue(settingsKeyName, valueName, level) as int?;
        }

        /// <summary>
        /// Get the value of UseSSL
        /// </summary>
        /// <param name="repoName">Repository name.</param>
        /// <param name="hasValue">hasValue</param>
        /// <param name="level">level</param>
        /// <returns>The value of UseSSL option.</returns>
        public static bool GetUseSSL(string repoName, ref bool hasValue, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            string? strValue = GetProfileSettingsValueString(repoName, UseSSL, level);
            // An empty or missing string falls back to a DWORD read of the same value, where any
            // non-zero number means true.
            if (String.IsNullOrEmpty(strValue))
            {
                int? intValue = GetProfileSettingsValueInt(repoName, UseSSL, level);
                if (!intValue.HasValue)
                {
                    // hasValue false tells the caller that no setting exists at all, as opposed to
                    // a stored false.
                    hasValue = false;
                    return false;
                }

                hasValue = true;
                return intValue.Value != 0;
            }

            hasValue = true;
            // Only "1", "y" and "yes", in any case, count as true; any other non-empty string,
            // such as "0" or "no", returns false with hasValue still true.
            if (String.Equals(strValue, "1", StringComparison.InvariantCultureIgnoreCase) ||
                String.Equals(strValue, "y", StringComparison.InvariantCultureIgnoreCase) ||
                String.Equals(strValue, "yes", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the log.
        /// </summary>
        /// <param name="enableLog">if set to <c>true</c> [enable log].</param>
        /// <param name="logPath">The log path.</param>
        /// <param name="logMaxSize">Maximum size of the log.</param>
        /// <param name="logMaxRollBackups">The log maximum roll backups.</param>
        public static void GetLog(out bool enableLog, out LogLevel logLevel, out string logPath, out long logMaxSize, out int logMaxRollBackups, out int logMaxDay)
        {
            enableLog = false;
            logLevel = LogLevel.Debug;
            logPath = string.Empty;
            // Defaults apply when a value is absent: Debug level, 10 MB (10,485,760 bytes), -1
            // roll backups and 7 days of retention.
            logMaxSize = 10 * 1024 * 1024; // 10MB default
            logMaxRollBackups = -1;
            logMaxDay = 7;
            string? logFlag = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogFlagName, RegistryValueLevel.Private) as string;
            // Only y, yes, t or true, in any case, turn logging on; a missing value, "1" or "no"
            // leave it off, and SetLog writes "yes" or "no" to match.
            enableLog = string.Equals(logFlag, "y", StringComparison.InvariantCultureIgnoreCase) || string.Equals(logFlag, "yes", StringComparison.InvariantCultureIgnoreCase) || string.Equals(logFlag, "t", StringComparison.InvariantCultureIgnoreCase) || string.Equals(logFlag, "true", StringComparison.InvariantCultureIgnoreCase);

            string? strLogLevel = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogLevelName, RegistryValueLevel.Private) as string;
            if (!string.IsNullOrEmpty(strLogLevel))
            {
                // Matches an enum member name ignoring case, e.g. "warn" selects Warn.
                Enum.TryParse(strLogLevel, true, out logLevel);
            }

            logPath = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogPathName, RegistryValueLevel.Private) as string;

            // Set default path when logPath is empty or logPath is invalid
            if (string.IsNullOrEmpty(logPath) || !IOUtil.IsPathValid(logPath))
            {
                // The fallback is a logs folder under the personal app-data folder from IOUtil.
                logPath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), "logs");
            }

            // The folder is created only when logging is on, so a disabled logger creates nothing
            // on disk.
            if (enableLog && !Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            // Change MB to bytes
            int? size = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxSizeName, RegistryValueLevel.Private) as int?;
            if (size.HasValue)
            {
                // The registry holds megabytes as a DWORD: 5 becomes 5 × 1024 × 1024 = 5,242,880
                // bytes. A stored 0 or negative number makes LogWrapper.Initialize write a plain
                // file instead of a size-rolled one.
                logMaxSize = 1024 * 1024 * size.Value;
            }

            int? logMaxRollBack = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxRollBackupsName, RegistryValueLevel.Private) as int?;
            if (logMaxRollBack.HasValue)
            {
                // Passed unchanged to the rolling appender's backup count in
                // LogWrapper.Initialize.
                logMaxRollBackups = logMaxRollBack.Value;
            }

            int? logMaxD = GetRegistryKeyValueNoLog(CaldadorOptionsKey, LogMaxDayName, RegistryValueLevel.Private) as int?;
            if (logMaxD.HasValue)
            {
                // Age limit in days for DeleteOldLogs; 0 or a negative number turns off deletion
                // of old log files.
                logMaxDay = logMaxD.Value;
            }
        }

        public static string? GetCaldadorOptionsValueString(string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            // Logged read of the options key; with the default Private level it reads
            // HKEY_CURRENT_USER.
            return GetRegistryKeyValue(CaldadorOptionsKey, valueName, level) as string;
        }

        public static void SetCaldadorOptionsValueString(string valueName, string value)
        {
            RegistryKey? regKey = null;
            try
            {
                // Same write path as SetRegistryKeyValueNoLog, fixed to the options key, with
                // errors ignored.
                regKey = Registry.CurrentUser.OpenSubKey(CaldadorOptionsKey, true);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(CaldadorOptionsKey);
                }

                if (regKey != null)
                {
                    regKey.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the log.
        /// </summary>
        /// <param name="enableLog">if set to <c>true</c> [enable log].</param>
        /// <param name="logPath">The log path.</param>
        public static void SetLog(bool enableLog, string logPath)
        {
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogFlagName, enableLog ? "yes" : "no");

            // Every call resets the level to Debug, replacing any other level stored earlier.
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogLevelName, LogLevel.Debug.ToString());
            SetRegistryKeyValueNoLog(CaldadorOptionsKey, LogPathName, logPath);

            // The folder is created even when logging is being turned off. Values written here
            // take effect the next time LogWrapper.Initialize reads them through GetLog.
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
        }
    }
}
