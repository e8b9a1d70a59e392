using System;
using System.Threading;
using Common;
using RegistryCleaner.Scaners;

namespace RegistryCleaner
{
    /// <summary>
    /// Runs the scanners on a thread of its own and reports their progress through its events.
    /// One operation runs at a time.
    /// </summary>
    public class RegScannerMasterClass
    {
        private readonly object _lock = new object();
        private readonly ManualResetEvent _resumed = new ManualResetEvent(true);
        private bool _isWorking;

        public event CleaningComplitedDelegate CleaningComplited;
        public event CleaningRegKeyChangedDelegate CleaningRegKeyChanged;
        public event CleaningStateChangedDelegate CleaningStateChanged;
        public event RestoringComplitedDelegate RestoringComplited;
        public event RestoringRegKeyChangedDelegate RestoringRegKeyChanged;
        public event RestoringStateChangedDelegate RestoringStateChanged;
        public event ScaningComplitedDelegate ScaningComplited;
        public event ScaningPathChangedDelegate ScaningPathChanged;
        public event ScaningScanerChangedDelegate ScaningScanerChanged;
        public event ScaningStateChangedDelegate ScaningStateChanged;

        /// <summary>
        /// Starts a scan; false, starting nothing, while an operation runs.
        /// </summary>
        public bool StartScaning()
        {
            return StartOperation(Scan, () => { if (ScaningComplited != null) ScaningComplited(); });
        }

        public void Pause()
        {
            _resumed.Reset();
        }

        public void Resume()
        {
            _resumed.Set();
        }

        /// <summary>
        /// Blocks the calling scanner while the master is paused.
        /// </summary>
        public void WaitWhilePause()
        {
            _resumed.WaitOne();
        }

        internal void OnScaningPathChanged(string path)
        {
            if (ScaningPathChanged != null) ScaningPathChanged(path);
        }

        private bool StartOperation(Action operation, Action complited)
        {
            lock (_lock)
            {
                if (_isWorking) return false;
                _isWorking = true;
            }
            new Thread(() =>
            {
                operation();
                lock (_lock) _isWorking = false;
                complited();
            }).Start();
            return true;
        }

        private void Scan()
        {
            if (ScaningStateChanged != null) ScaningStateChanged(true);
            HelpfulClass.RegKeyErrors.Clear();
            var scanners = new BaseScanner[]
            {
                new StartupFiles(this), new SystemDrivers(this), new UserMRULists(this), new WindowsFonts(this),
                new WindowsHelpFiles(this), new WindowsSounds(this)
            };
            foreach (var scanner in scanners)
            {
                if (ScaningScanerChanged != null)
                    ScaningScanerChanged((ScanersEnum)Enum.Parse(typeof(ScanersEnum), scanner.ScannerName));
                scanner.StartScaning();
            }
            if (ScaningStateChanged != null) ScaningStateChanged(false);
        }
    }
}
