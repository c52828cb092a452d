/*
 * Raises one ProfileChanged event whenever files in a profile directory are created, changed,
 * deleted or renamed. A FileSystemWatcher is the primary source. When it reports an error, a
 * FileIntervalWatcher polling the same path is started, and both then feed the same event.
 * Subscribers receive null EventArgs on whichever thread raised the underlying event, and Dispose
 * releases both watchers.
 */
using System;
using System.IO;
using System.Diagnostics;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// double-layer of file monitoring is used to improve the reliability. 
    /// </summary>
    class ProfileWatcher : IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ProfileWatcher");

        private FileSystemWatcher _fileWatcher = null;

        private FileIntervalWatcher _fileIntervalWatcher = null;
        private int _monitorInterval;

        private bool _disposed = false;

        public event EventHandler<EventArgs> ProfileChanged;

        /// <summary>
        /// monitorInterval is in milliseconds (default 60000, one minute) and is only stored until
        /// a polling fallback is needed. The FileSystemWatcher constructor sits outside the try, so
        /// an invalid directory still throws. A failure to start raising events is only logged, and
        /// Enable can be retried later.
        /// </summary>
        public ProfileWatcher(string profileDir, int monitorInterval = 60000)
        {
            _fileWatcher = new FileSystemWatcher(profileDir);
            _fileWatcher.Changed += _fileWatcher_Changed;
            _fileWatcher.Created += _fileWatcher_Created;
            _fileWatcher.Deleted += _fileWatcher_Deleted;
            _fileWatcher.Renamed += _fileWatcher_Renamed;
            _fileWatcher.Error += _fileWatcher_Error;
            _monitorInterval = monitorInterval;
            try
            {
                _fileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                log.Error("fail to start the watcher", ex);
            }
        }

        private void OnProfileChanged()
        {
            if (ProfileChanged != null)
                ProfileChanged(this, null);
        }

        void _fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            log.Debug("file deleted");
            OnProfileChanged();
        }

        void _fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            log.Debug("file created");
            OnProfileChanged();
        }

        void _fileWatcher_Renamed(object sender, FileSystemEventArgs e)
        {
            log.Debug("file renamed");
            OnProfileChanged();
        }

        void _fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            log.Debug("file changed");
            OnProfileChanged();
        }

        /// <summary>
        /// The null check creates the polling fallback at most once. Later errors do not replace or
        /// stop it, and the FileSystemWatcher keeps running alongside it.
        /// </summary>
        void _fileWatcher_Error(object sender, ErrorEventArgs e)
        {
            log.DebugFormat("error occurred: {0}", e.GetException().Message);
            if (_fileIntervalWatcher == null && sender is FileSystemWatcher)
            {
                log.Debug("start FileIntervalWatcher");
                _fileIntervalWatcher = new FileIntervalWatcher(((FileSystemWatcher)sender).Path, _monitorInterval);
                _fileIntervalWatcher.ProfileChanged += _fileIntervalWatcher_Changed;
            }
        }

        void _fileIntervalWatcher_Changed(object sender, EventArgs e)
        {
            log.Debug("Remote file changed");
            OnProfileChanged();
        }

        /// <summary>
        /// Enable and Disable toggle only the FileSystemWatcher, while a polling fallback keeps
        /// running until Dispose. Any exception from the toggle, including one after Dispose has
        /// cleared the field, is caught and logged.
        /// </summary>
        public void Enable()
        {
            try
            {
                _fileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                log.Error("fail to enable the watcher", ex);
            }
        }

        public void Disable()
        {
            try
            {
                _fileWatcher.EnableRaisingEvents = false;
            }
            catch (Exception ex)
            {
                log.Error("fail to disable the watcher", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeated Dispose calls do nothing, and each field is nulled
        /// after its watcher is disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    //managed obj
                    if (_fileWatcher != null)
                    {
                        _fileWatcher.Dispose();
                        _fileWatcher = null;
                    }

                    if (_fileIntervalWatcher != null)
                    {
                        _fileIntervalWatcher.Dispose();
                        _fileIntervalWatcher = null;
                    }
                }
                _disposed = true;
            }
        }
    }
}
