/*
 * Finds sound-event registry entries whose default value names a file that does not exist, and
 * records them as missing-file errors. The constructor walks the whole tree under each path
 * GetUsersSubKeyNames returns for AppEvents\Schemes\Apps, storing the full name of every key it
 * reaches. StartScaning then opens each stored key, reads the default value of its .Current and
 * .Default subkeys, and reports the missing ones. One exception anywhere stops the scan and makes
 * it return false.
 */
using System;
using System.Collections.Generic;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class WindowsSounds : BaseScanner
    {
        private static readonly string ScanerValue = "_Sounds";
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        private List<string> _scanPaths;

        public WindowsSounds(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            // Unlike the other scanners, this one passes a full path beginning with
            // HKEY_CURRENT_USER.
            var UsersSubKeyes = HelpfulClass.GetUsersSubKeyNames(
                @"HKEY_CURRENT_USER\AppEvents\Schemes\Apps");
            foreach (var UsersSubKey in UsersSubKeyes)
            {
                var key = _helpfulClass.OpenRegKey(UsersSubKey);

                if (key == null) continue;
                CreateScanPathes(key);
                key.Close();
            }
        }

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "WindowsSounds"; }
        }

        /// <summary>
        /// Depth-first, pre-order: a key's name is added before those of its subkeys, so a parent
        /// always comes before its children in ScanPaths. Each child is closed once its own subtree
        /// is done; the caller closes the key it passed in.
        /// </summary>
        private void CreateScanPathes(RegistryKey parrent)
        {
            ScanPaths.Add(parrent.Name);
            var SubKeyNames = parrent.GetSubKeyNames();
            foreach (var SubKeyName in SubKeyNames)
            {
                RegScannerMasterClass.WaitWhilePause();
                var key = parrent.OpenSubKey(SubKeyName);
                if (key == null) continue;
                CreateScanPathes(key);
                key.Close();
            }
        }

        public override bool StartScaning()
        {
            // A single try covers all paths, so an exception in one stops the rest. In that case
            // the Finished line is not logged, and an error line is logged instead.
            try
            {
                Logger.Log(@"Starting: " + ScanerValue);
                foreach (var ScanPath in ScanPaths)
                {
                    // Each stored path is a full key name, opened under its own hive.
                    var key = _helpfulClass.OpenRegKey(ScanPath);
                    if (key == null) continue;
                    var SubKeyNames = key.GetSubKeyNames();
                    foreach (var SubKeyName in SubKeyNames)
                    {
                        RegScannerMasterClass.WaitWhilePause();
                        if (string.IsNullOrEmpty(SubKeyName)) continue;
                        // Only subkeys named .Current or .Default are checked, ignoring case as
                        // registry key names do.
                        if (string.Compare(SubKeyName, ".Current", StringComparison.OrdinalIgnoreCase) != 0)
                            if (string.Compare(SubKeyName, ".Default", StringComparison.OrdinalIgnoreCase) != 0) continue;
                        var soundKey = key.OpenSubKey(SubKeyName);
                        if (soundKey == null) continue;
                        // Progress is reported with the sound subkey alone, before its value is
                        // read.
                        PathChanged(soundKey);
                        // The empty string names the key's default value.
                        var Path = soundKey.GetValue("") as string;
                        if (string.IsNullOrEmpty(Path)) continue;
                        if (HelpfulClass.FileExists(Path)) continue;
                        // Here the fixed label SoundPath takes the place of a value name.
                        _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsSounds, ScanerValue,
                                                        RegErrorTypes.MissingFile, soundKey.ToString(), @"SoundPath");
                    }
                    key.Close();
                }
                Logger.Log(@"Finished: " + ScanerValue);
                return true;
            }
            catch (Exception)
            {
                Logger.Log(@"error: ScanForMissingSounds on " + ScanerValue);
                return false;
            }
        }
    }
}
