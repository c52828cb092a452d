/*
 * Checks and parses stored profile version strings, and loads and saves the list of custom profile
 * locations in the file named by IOUtil.GetCustomProfileSettingFile. Load and save work as a pair:
 * saving an empty list deletes the file, and loading a missing or unreadable file gives an empty
 * list.
 */
namespace Obnevio.Connector.Utils
{
    using Obnevio.Connector.Models;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    public class ProfileUtil
    {
        public static bool IsProfile90(string version)
        {
            // Exact string comparison, so "1.0" matches but "1.00" or " 1.0" does not, and null
            // gives false.
            return version == "1.0";
        }

        public static bool IsProfile91(string version)
        {
            return version == "1.1";
        }

        public static bool IsProfile90Or91(string version)
        {
            return IsProfile91(version) || IsProfile90(version);
        }

        public static bool IsProfile100(string version)
        {
            return version == "1.2";
        }

        public static double ParseProfileVersion(string version)
        {
            // Uses the invariant culture, so "1.2" parses to 1.2 whatever the user's decimal
            // separator is; a non-numeric string throws rather than returning a default.
            return double.Parse(version, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Load profile setting from ProfileSetting.xml
        /// to Path.Combine(IOUtil.AppDataSettingDirectory, CALDADORSettingFilename);
        /// </summary>
        /// <returns>The list of custom profile setting items</returns>
        public static List<CustomProfileLocation> LoadCustomProfileSettings()
        {
            var resCustomDirs = new List<CustomProfileLocation>();
            var filepath = IOUtil.GetCustomProfileSettingFile();
            if (File.Exists(filepath))
            {
                try
                {
                    CALDADORCustomProfileSetting? setting = (CALDADORCustomProfileSetting?)CALDADORSerializer.Deserialize(filepath, typeof(CALDADORCustomProfileSetting));
                    if (setting != null)
                    {
                        resCustomDirs.AddRange(setting.PSettings);
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        // A file that fails to deserialize is removed, so later loads start from
                        // an empty list instead of failing again; this call still returns the
                        // empty list, since nothing was added before the failure.
                        File.Delete(filepath);
                    }
                    catch (Exception)
                    {
                        // Eat any exception when deleting the file
                    }
                }
            }

            return resCustomDirs;
        }

        /// <summary>
        /// Save profile settings to ProfileSetting.xml 
        /// to Path.Combine(IOUtil.AppDataSettingDirectory, CALDADORSettingFilename);
        /// </summary>
        /// <param name="pSettings">A list of profile setting items.</param>
        public static void SaveCustomProfilePaths(List<CustomProfileLocation> pSettings)
        {
            var filePath = IOUtil.GetCustomProfileSettingFile();

            // An empty list deletes the file instead of writing an empty setting, and
            // LoadCustomProfileSettings reads a missing file back as an empty list.
            if (pSettings.Count == 0)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            else
            {
                var caldadorSettings = new CALDADORCustomProfileSetting();
                caldadorSettings.PSettings.AddRange(pSettings);
                CALDADORSerializer.Serialize(caldadorSettings, filePath);
            }
        }
    }
}
