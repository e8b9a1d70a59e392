/*
 * Checks the string values stored directly on the services key and records each one whose data is
 * not an existing file as a missing-file error. StartScaning opens each listed path and hands the
 * key to ScanMissingDrivers; only values of the key itself are read, not its subkeys.
 */
using System;
using System.Collections.Generic;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class SystemDrivers : BaseScanner
    {
        private static readonly string ScanerValue = "_SystemDrivers";
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        private List<string> _scanPaths;

        public SystemDrivers(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"system\currentcontrolset\services");
        }

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "SystemDrivers"; }
        }

        /// <summary>
        /// An exception thrown while opening or scanning a path is caught here and makes the result
        /// false; a null key also yields false through ScanMissingDrivers.
        /// </summary>
        public override bool StartScaning()
        {
            var result = true;
            Logger.Log(@"Starting: " + ScanerValue);
            foreach (var ScanPath in ScanPaths)
            {
                try
                {
                    result &= ScanMissingDrivers(_helpfulClass.OpenRegKey(ScanPath));
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            Logger.Log(@"Finished: " + ScanerValue);
            return result;
        }

        private bool ScanMissingDrivers(RegistryKey key_Driver)
        {
            if (key_Driver == null) return false;
            var Driversnames = key_Driver.GetValueNames();
            foreach (var name in Driversnames)
            {
                RegScannerMasterClass.WaitWhilePause();
                // An empty name is the key's default value, and it is skipped before any progress
                // is reported.
                if (string.IsNullOrEmpty(name)) continue;
                var str = key_Driver.GetValue(name) as string;
                PathChanged(key_Driver, name);
                // Progress has already been reported at this point, so values holding non-strings
                // or empty strings are shown even though they are never checked.
                if (string.IsNullOrEmpty(str)) continue;
                if (!HelpfulClass.FileExists(str))
                {
                    _helpfulClass.AddNewRegKeyError(ScanersEnum.SystemDrivers, ScanerValue,
                                                    RegErrorTypes.MissingFile, key_Driver.ToString(), name, name);
                }
            }
            key_Driver.Close();
            // Returns true whatever was found; only a null key or an exception gives a failed
            // result.
            return true;
        }
    }
}
