namespace Obnevio.Connector.Utils
{
    using log4net.Appender;
    using log4net.Util;
    using System;
    using System.IO;

    /// <summary>
    /// Rolls by size only, and only when IfRollover is set. Each rolled file is named from the
    /// local time to the second and placed in the configured file's folder.
    /// </summary>
    public class CustomRollingAppender : RollingFileAppender
    {
        public bool IfRollover { get; set; }

        public CustomRollingAppender(bool ifRollover)
        {
            IfRollover = ifRollover;
        }

        /// <summary>
        /// Performs any required rolling before outputting the next event
        /// </summary>
        /// <remarks>
        /// <para>
        /// Handles append time behaviours for CustomRollingAppender.  This checks
        /// if the current file is larger than or equal to maxFileSize given in the Parameter.
        /// If so, then a new file is opened.
        /// </para>
        /// </remarks>
        protected override void AdjustFileBeforeAppend()
        {
            // Count is the byte count of the file currently open, so it starts again after each
            // roll. Two rolls in the same second give the same name, and opening with append false
            // truncates that file.
            if (IfRollover == true && ((CountingQuietTextWriter)this.QuietWriter).Count >= this.MaxFileSize)
            {
                string rolledFileName = String.Format("caldador-log-{0}.txt", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                string parentDir = Directory.GetParent(this.File).FullName;
                OpenFile(Path.Combine(parentDir, rolledFileName), false);
            }
        }
    }
}
