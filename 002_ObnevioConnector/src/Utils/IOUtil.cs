namespace Obnevio.Connector.Utils
{
    using System;
    using System.IO;

    /// <summary>
    /// Folders and files of the program's settings and profiles.
    /// </summary>
    public static class IOUtil
    {
        private const string CompanyFolderName = "Obnevio";
        private const string ProductFolderName = "LFConnector";
        private const string OverrideFolderName = "Override";
        private const string OverrideFileName = "ProfileOverride.xml";
        private const string CustomProfileSettingFileName = "ProfileSetting.xml";

        public static string GetPersonalAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolderName, ProductFolderName);
        }

        public static string GetAllUsersAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolderName, ProductFolderName);
        }

        public static string GetCurrentUserOverrideDataFolder()
        {
            return Path.Combine(GetPersonalAppDataFolder(), OverrideFolderName);
        }

        public static string GetCurrentUserOverrideFile()
        {
            return Path.Combine(GetCurrentUserOverrideDataFolder(), OverrideFileName);
        }

        public static string GetCustomProfileSettingFile()
        {
            return Path.Combine(GetPersonalAppDataFolder(), CustomProfileSettingFileName);
        }

        /// <summary>
        /// True for a rooted path without invalid characters.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            try
            {
                return Path.IsPathRooted(path) && Path.GetFullPath(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Full path of a file in folder named after name, with the characters a file name can't
        /// hold replaced, and a number added when such a file exists already.
        /// </summary>
        public static string GetValidFileName(string folder, string name, string ext)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            string path = Path.Combine(folder, name + ext);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, name + "_" + i + ext);
            return path;
        }
    }
}
