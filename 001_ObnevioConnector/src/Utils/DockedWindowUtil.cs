namespace Obnevio.Connector.Utils
{
    using System;
    using System.IO;
    public class DockedWindowUtil
    {
        private static readonly string DockedWindowFolderName = "DockWindow";

        private static readonly LogWrapper log = LogWrapper.GetLogger("Util.DockedWindowUtil");

        /// <summary>
        /// Read the stored web browser url of the dock window. Return empty string if none was stored previously
        /// </summary>
        /// <returns></returns>
        public static string ReadDockWindowInfo(string flowId)
        {
            string url = string.Empty;
            string fileFullName = Path.Combine(IOUtil.GetPersonalAppDataFolder(), DockedWindowFolderName,
                                                flowId);

            if (File.Exists(fileFullName))
            {
                using (StreamReader sr = File.OpenText(fileFullName))
                {
                    string line = string.Empty;
                    // Read url from file
                    line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                        url = line;
                }
            }

            return url;
        }

        /// <summary>
        /// Write selected browser's url to the personal app data folder.
        /// </summary>
        public static void WriteDockWindowInfo(string plainText, string flowId)
        {

            string folderFullName = Path.Combine(IOUtil.GetPersonalAppDataFolder(), DockedWindowFolderName);
            string fileFullName;

            // check if directory exists if not create one
            if (!Directory.Exists(folderFullName))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(folderFullName);
                dirInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            fileFullName = Path.Combine(folderFullName, flowId);

            try
            {
                // File.Create truncates an existing file, so only the latest value is kept.
                // ReadLine strips the newline WriteLine adds.
                using (StreamWriter sw = new StreamWriter(File.Create(fileFullName)))
                {
                    sw.WriteLine(plainText);
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
    }
}
