using Obnevio.Connector.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Polling fallback of ProfileWatcher for folders where file notifications fail (network
    /// shares): every interval it compares the names, sizes and write times of the profile files
    /// with the last look and reports a difference once.
    /// </summary>
    class FileIntervalWatcher : IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FileIntervalWatcher");

        private readonly string _path;
        private readonly object _lock = new object();
        private Timer _timer;
        private string _lastState;

        public event EventHandler<EventArgs> ProfileChanged;

        public FileIntervalWatcher(string path, int interval)
        {
            _path = path;
            _lastState = ReadState();
            _timer = new Timer(OnTick, null, interval, interval);
        }

        private string ReadState()
        {
            try
            {
                return string.Join("|", new DirectoryInfo(_path).GetFiles("*.xml")
                    .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(f => f.Name + ";" + f.Length + ";" + f.LastWriteTimeUtc.Ticks));
            }
            catch (Exception ex)
            {
                // An unreachable folder is a state of its own, so losing and getting back the
                // share are both reported.
                log.Debug("fail to read the profile folder", ex);
                return null;
            }
        }

        private void OnTick(object state)
        {
            // Ticks may overlap on a slow share; one change is reported by one tick only.
            lock (_lock)
            {
                string current = ReadState();
                if (current == _lastState) return;
                _lastState = current;
            }
            ProfileChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
