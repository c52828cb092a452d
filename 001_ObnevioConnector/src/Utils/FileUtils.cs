/*
 * Deletes and moves files on disk. MoveFile prepares the destination folder first: it expands
 * environment variables, replaces invalid path characters with underscores and creates the folder
 * if it is missing. It then moves the file under a name that doesn't collide with an existing
 * file, using ExtractBaseAndExtension to insert a counter before the extension.
 */
namespace Obnevio.Connector.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    internal class FileUtils
    {
        public static void DeleteFile(string sourceFile)
        {
            FileInfo file = new FileInfo(sourceFile);
            file.Delete();
        }

        /// <summary>
        /// Swallows every exception, so a missing, locked or undeletable file is silently left as
        /// it is.
        /// </summary>
        public static void SafeDeleteFile(string sourceFile)
        {
            try
            {
                DeleteFile(sourceFile);
            }
            catch
            {
                // do not do anything
            }
        }

        public static void MoveFile(string sourceFile, string destinationFolder)
        {
            // A null or empty destination makes this a no-op, and the source file stays where it
            // was.
            if (string.IsNullOrEmpty(destinationFolder))
            {
                return;
            }
            destinationFolder = Environment.ExpandEnvironmentVariables(destinationFolder);
            destinationFolder = EscapeInvalidCharInFolderPath(destinationFolder);
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }
            FileInfo file = new FileInfo(sourceFile);

            // A backslash is added only when missing, so "C:\Out" and "C:\Out\" give the same
            // target path.
            string destinationFile = string.Copy(destinationFolder);
            if (!destinationFile.EndsWith("\\"))
            {
                destinationFile += "\\";
            }
            destinationFile += file.Name;
            ExtractBaseAndExtension(destinationFile, out string basePath, out string extension);
            int index = 0;
            // Counts up until a free name is found. If "report.pdf" exists this tries "report
            // (1).pdf", then "report (2).pdf", and so on.
            while (File.Exists(destinationFile))
            {
                index++;
                destinationFile = string.Format("{0} ({1}){2}", new object[] { basePath, index, extension });
            }
            file.MoveTo(destinationFile);
        }

        private static void ExtractBaseAndExtension(string fullPath, out string basePath, out string extension)
        {
            basePath = fullPath;
            extension = string.Empty;
            int separatorIndex = fullPath.LastIndexOf('.');
            int folderSeparatorIndex = fullPath.LastIndexOf('\\');
            // A dot counts as the extension start only when it comes after the last backslash.
            // "C:\a.b\file" therefore has no extension, and its base is the whole path.
            if (separatorIndex >= 0 && separatorIndex > folderSeparatorIndex)
            {
                basePath = fullPath.Substring(0, separatorIndex);
                extension = fullPath.Substring(separatorIndex);
            }
        }

        private static string EscapeInvalidCharInFolderPath(string path)
        {
            // Each character that appears in Path.GetInvalidPathChars becomes '_' and every other
            // character is kept, so the length never changes.
            List<char> invalidFilePathChars = new List<char>(Path.GetInvalidPathChars());
            StringBuilder sb = new StringBuilder(path.Length);
            foreach (char c in path)
            {
                if (invalidFilePathChars.Contains(c))
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
