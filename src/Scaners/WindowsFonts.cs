/*
 * Checks each string value of the fonts key and records it as a missing-file error when its data
 * names no existing file, either as given or inside the system Fonts folder. StartScaning opens
 * the key and hands it to ScanForInvalidFonts, and any exception there turns the result false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class WindowsFonts : BaseScanner
    {
        private static readonly string ScanerValue = "_Fonts";
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        private List<string> _scanPaths;

        public WindowsFonts(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"software\microsoft\windows nt\currentversion\fonts");
        }

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "WindowsFonts"; }
        }
        /// <summary>
        /// Both catch blocks give the same result. A null key or an unresolved Fonts folder also
        /// yields false, returned from ScanForInvalidFonts.
        /// </summary>
        public override bool StartScaning()
        {
            var result = true;
            Logger.Log(@"Starting: " + ScanerValue);
            foreach (var ScanPath in ScanPaths)
            {
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    result &= ScanForInvalidFonts(_helpfulClass.OpenRegKey(ScanPath));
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
        private bool ScanForInvalidFonts(RegistryKey key_Fonts)
        {
            if (key_Fonts == null) return false;
            // The folder path is needed for the second lookup below, so without it no value is
            // checked at all.
            var systemfonts = HelpfulClass.GetSpecialFolderPath(CSIDL.Fonts);
            if (string.IsNullOrEmpty(systemfonts)) return false;
            var names = key_Fonts.GetValueNames();
            foreach (var name in names)
            {
                RegScannerMasterClass.WaitWhilePause();
                // Progress is reported for every value, including the non-string or empty ones
                // skipped below.
                PathChanged(key_Fonts, name);
                var str = key_Fonts.GetValue(name) as string;
                if (string.IsNullOrEmpty(str)) continue;
                if (HelpfulClass.FileExists(str)) continue;
                // Bare file names such as "arial.ttf" are resolved against the Fonts folder. The
                // error below is added only when both checks fail.
                if (File.Exists(string.Format("{0}\\{1}", systemfonts, str))) continue;
                // Example: for a value named Arial (TrueType) with data arial.ttf, the error is
                // added only if neither arial.ttf nor <Fonts>\arial.ttf exists. The value name
                // goes in both of the last arguments.
                _helpfulClass.AddNewRegKeyError(ScanersEnum.WindowsFonts, ScanerValue,
                                                RegErrorTypes.MissingFile, key_Fonts.ToString(), name,
                                                name);
            }
            // An exception inside the loop propagates to StartScaning before this point is
            // reached.
            key_Fonts.Close();
            return true;
        }
    }
}
