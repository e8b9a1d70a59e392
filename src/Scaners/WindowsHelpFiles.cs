/*
 * Checks the values under the Explorer tips and help-files keys and records those that point to no
 * existing file as missing-file errors. StartScaning passes each path string to
 * ScanForMissingHelpFiles, which opens the key itself and returns false only when it cannot be
 * opened. Exceptions are caught in StartScaning and also turn the result false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class WindowsHelpFiles : BaseScanner
    {
        private static readonly string ScanerValue = "_HelpFiles";
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        private List<string> _scanPaths;

        public WindowsHelpFiles(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"software\microsoft\windows\currentversion\explorer\tips");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\explorer\helpfiles");
        }

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "WindowsHelpFiles"; }
        }

        public override bool StartScaning()
        {
            var result = true;
            Logger.Log(@"Starting: " + ScanerValue);
            foreach (var ScanPath in ScanPaths)
            {
                // Called once per path here, and again for each value inside
                // ScanForMissingHelpFiles.
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    if (ScanPath == null) continue;
                    result &= ScanForMissingHelpFiles(ScanPath);
                }
                catch (SecurityException)
                {
                    result = false;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            Logger.Log(@"Finished: " + ScanerValue);
            return result;
        }

        private bool ScanForMissingHelpFiles(string ScanPath)
        {
            var key = _helpfulClass.OpenRegKey(ScanPath);
            if (key == null) return false;
            var names = key.GetValueNames();
            foreach (var name in names)
            {
                RegScannerMasterClass.WaitWhilePause();
                var str = key.GetValue(name) as string;
                // Progress is reported before the empty checks, so values that are skipped are
                // still shown.
                PathChanged(key, name);
                if (string.IsNullOrEmpty(name)) continue;
                if (string.IsNullOrEmpty(str)) continue;
                // An entry passes if str, name or str combined with name exists as a file; only when
                // none does is it reported.
                if (HelpfulClass.FileExists(str)) continue;
                if (HelpfulClass.FileExists(name)) continue;
                // Path.Combine treats str as a folder: with str C:\Help and name app.hlp, it
                // checks C:\Help\app.hlp.
                if (HelpfulClass.FileExists(Path.Combine(str, name))) continue;
                // Only the value name is recorded, in both of the last two arguments.
                _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsHelpFiles, ScanerValue,
                                                RegErrorTypes.MissingFile, key.ToString(), name, name);
            }
            key.Close();
            return true;
        }
    }
}
