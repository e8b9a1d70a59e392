/*
 * Runs scan, clean or restore, one at a time, each on a new thread, and raises its events on that
 * thread. A scan empties HelpfulClass's shared error list, then runs each scanner in turn; the
 * scanners add errors and report paths back through OnScaningPathChanged. A clean deletes each
 * listed value it can still read and moves its error, with the data and kind, into a private
 * cleaned list. A restore writes that list back and empties it. Pause and Resume toggle a gate
 * that WaitWhilePause blocks on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common;
using Microsoft.Win32;
using RegistryCleaner.Scaners;

namespace RegistryCleaner
{
    /// <summary>
    /// Scans, cleans and restores on a thread of its own and reports the progress through its
    /// events. One operation runs at a time.
    /// </summary>
    public class RegScannerMasterClass
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Signalled means running. It starts set; Pause resets it so that WaitWhilePause blocks,
        /// and Resume sets it to release every waiter.
        /// </summary>
        private readonly ManualResetEvent _resumed = new ManualResetEvent(true);
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        /// <summary>
        /// Kept apart from HelpfulClass's list, so a later scan's Clear leaves it alone and a
        /// restore still writes these values back.
        /// </summary>
        private readonly List<RegKeyError> _cleanedRegKeyErrors = new List<RegKeyError>();
        /// <summary>
        /// Guarded by _lock. It is true from StartOperation's check until the worker has finished
        /// its operation.
        /// </summary>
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
            // The lambda reads the event when it runs, so handlers added after the start are still
            // called.
            return StartOperation(Scan, () => { if (ScaningComplited != null) ScaningComplited(); });
        }

        /// <summary>
        /// Deletes the listed values, keeping them for a restore; false, starting nothing, while an
        /// operation runs.
        /// </summary>
        public bool StartCleaning()
        {
            return StartOperation(Clean, () => { if (CleaningComplited != null) CleaningComplited(); });
        }

        /// <summary>
        /// Writes the cleaned values back; false, starting nothing, while an operation runs.
        /// </summary>
        public bool StartRestoring()
        {
            return StartOperation(Restore, () => { if (RestoringComplited != null) RestoringComplited(); });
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

        /// <summary>
        /// Called through BaseScanner.PathChanged on the worker thread.
        /// </summary>
        internal void OnScaningPathChanged(string path)
        {
            if (ScaningPathChanged != null) ScaningPathChanged(path);
        }

        private bool StartOperation(Action operation, Action complited)
        {
            lock (_lock)
            {
                // The check and the set share one lock, so of two callers only one starts; the
                // other gets false.
                if (_isWorking) return false;
                _isWorking = true;
            }
            // The thread is a foreground thread, so the process stays alive until the operation
            // ends.
            new Thread(() =>
            {
                operation();
                // Cleared before the completed event, so a completed handler can already start the
                // next operation.
                lock (_lock) _isWorking = false;
                complited();
            }).Start();
            return true;
        }

        private void Scan()
        {
            if (ScaningStateChanged != null) ScaningStateChanged(true);
            // Each scan starts from an empty list; errors cleaned earlier stay in
            // _cleanedRegKeyErrors.
            HelpfulClass.RegKeyErrors.Clear();
            // The scanners run in this order, which matches the order of ScanersEnum's members.
            // AddNewRegKeyError keeps the first error for a key path and value name, so an earlier
            // scanner's entry wins.
            var scanners = new BaseScanner[]
            {
                new StartupFiles(this), new SystemDrivers(this), new UserMRULists(this), new WindowsFonts(this),
                new WindowsHelpFiles(this), new WindowsSounds(this)
            };
            foreach (var scanner in scanners)
            {
                // ScannerName must spell a ScanersEnum member exactly, or Enum.Parse throws. The
                // parse runs only while the event has a handler.
                if (ScaningScanerChanged != null)
                    ScaningScanerChanged((ScanersEnum)Enum.Parse(typeof(ScanersEnum), scanner.ScannerName));
                scanner.StartScaning();
            }
            if (ScaningStateChanged != null) ScaningStateChanged(false);
        }

        private void Clean()
        {
            if (CleaningStateChanged != null) CleaningStateChanged(true);
            // ToArray iterates over a copy, because the loop removes cleaned errors from the live
            // list.
            foreach (var error in HelpfulClass.RegKeyErrors.ToArray())
            {
                using (var key = _helpfulClass.OpenRegKey(error.KeyPath, true))
                {
                    // An error whose key or value is gone by now is passed over.
                    var data = key == null
                        ? null
                        : key.GetValue(error.ValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    // A skipped error stays in RegKeyErrors and raises no CleaningRegKeyChanged.
                    if (data == null) continue;
                    error.Data = data;
                    // The kind is read before the delete, while the value still exists.
                    error.Kind = key.GetValueKind(error.ValueName);
                    key.DeleteValue(error.ValueName);
                }
                // Only values actually deleted reach the cleaned list, so Restore never creates a
                // value that was not there.
                HelpfulClass.RegKeyErrors.Remove(error);
                _cleanedRegKeyErrors.Add(error);
                if (CleaningRegKeyChanged != null) CleaningRegKeyChanged(error.KeyPath);
            }
            if (CleaningStateChanged != null) CleaningStateChanged(false);
        }

        private void Restore()
        {
            if (RestoringStateChanged != null) RestoringStateChanged(true);
            // Each key is reopened by its saved path. Where the key has gone since the clean, that
            // value is skipped without an event, yet it is still dropped by the Clear below.
            foreach (var error in _cleanedRegKeyErrors)
            {
                using (var key = _helpfulClass.OpenRegKey(error.KeyPath, true))
                {
                    if (key == null) continue;
                    // The saved kind makes the value come back as it was, whether String,
                    // ExpandString or Binary.
                    key.SetValue(error.ValueName, error.Data, error.Kind);
                }
                if (RestoringRegKeyChanged != null) RestoringRegKeyChanged(error.KeyPath);
            }
            // Emptied whatever was skipped, so a second restore in a row writes nothing.
            _cleanedRegKeyErrors.Clear();
            if (RestoringStateChanged != null) RestoringStateChanged(false);
        }
    }
}
