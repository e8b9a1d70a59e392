/*
 * Looks for per-user recently-used and cache entries that refer to files which no longer exist,
 * and records them as missing-file errors. StartScaning runs three independent passes in order.
 * ScanMUICache treats value names under the two listed paths as file paths. ScanOpenSaveMRU
 * records every value under the OpenSavePidlMRU subkeys. ScanExplorerDocs decodes numbered
 * RecentDocs entries and looks for them in the Recent folder. Each pass gets its per-user paths
 * from GetUsersSubKeyNames and reports progress through PathChanged, and the overall result is
 * false if any pass returns false.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class UserMRULists : BaseScanner
    {
        private static readonly string ScanerValue = "_UserMRULists";
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        private List<string> _scanPaths;

        /// <summary>
        /// These two paths are read only by ScanMUICache; the other passes use their own constants.
        /// </summary>
        public UserMRULists(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"software\microsoft\windows\currentversion\explorer\comdlg32\openSaveMRU");
            ScanPaths.Add(@"software\classes\local settings\software\microsoft\windows\shell\muicache");
        }

        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "UserMRULists"; }
        }

        /// <summary>
        /// The &amp;= operator on bools does not short-circuit, so all three passes run even after
        /// one of them returns false.
        /// </summary>
        public override bool StartScaning()
        {
            var result = true;
            Logger.Log(@"Starting: " + ScanerValue);
            result &= ScanMUICache();
            result &= ScanOpenSaveMRU();
            result &= ScanExplorerDocs();
            Logger.Log(@"Finished: " + ScanerValue);
            return result;
        }

        /// <summary>
        /// Value names, not data, are checked as paths. Exceptions for one user key are swallowed
        /// and the next key is tried, so this pass always returns true.
        /// </summary>
        public bool ScanMUICache()
        {
            foreach (var ScanPath in ScanPaths)
            {
                var UsersSubKeyes = HelpfulClass.GetUsersSubKeyNames(ScanPath);
                foreach (var UsersSubKey in UsersSubKeyes)
                {
                    try
                    {
                        var MUICache_key = _helpfulClass.OpenRegKey(UsersSubKey);
                        if (MUICache_key == null) continue;
                        var Names = MUICache_key.GetValueNames();
                        foreach (var name in Names)
                        {
                            RegScannerMasterClass.WaitWhilePause();
                            if (name == "LangID") continue;
                            if (name.StartsWith("@")) continue;
                            PathChanged(MUICache_key, name);
                            // These Contains tests are case-sensitive substring matches, made
                            // after progress has been reported for the name.
                            if (name.Contains(".\\system32")) continue;
                            if (name.Contains(".\\System")) continue;
                            if (HelpfulClass.FileExists(name)) continue;
                            // The last argument is the part after the last backslash: for
                            // C:\Apps\tool.exe it is tool.exe. A name with no backslash, or with
                            // one only at index 0, is passed whole.
                            var lastBackslash = name.LastIndexOf("\\");
                            if (lastBackslash > 0)
                            {
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingFile, MUICache_key.ToString(),
                                                                name, name.Substring(lastBackslash + 1));
                            }
                            else
                            {
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingFile, MUICache_key.ToString(),
                                                                name, name);
                            }
                        }
                        MUICache_key.Close();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false if any user key threw an exception; the remaining user keys are still
        /// scanned.
        /// </summary>
        public bool ScanExplorerDocs()
        {
            var returnValue = true;
            const string ScanPath =
                @"software\microsoft\windows\currentversion\explorer\RecentDocs";
            var keys = HelpfulClass.GetUsersSubKeyNames(ScanPath);
            foreach (var key in keys)
            {
                try
                {
                    // The Recent folder is resolved once per user key, and every decoded name is
                    // looked for inside it.
                    var recentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                    var RecentDocs_key = _helpfulClass.OpenRegKey(key);
                    // A user without the key is passed over, and the other users are scanned.
                    if (RecentDocs_key == null) continue;
                    var SubKeyNames = RecentDocs_key.GetSubKeyNames();
                    foreach (var SubKeyName in SubKeyNames)
                    {
                        RegScannerMasterClass.WaitWhilePause();
                        var sub_key = RecentDocs_key.OpenSubKey(SubKeyName);
                        if (sub_key == null) continue;
                        var Names = sub_key.GetValueNames();
                        foreach (var name in Names)
                        {
                            RegScannerMasterClass.WaitWhilePause();
                            // Only names of one to three digits count as entries, such as 0 or 17;
                            // a name like MRUListEx does not match.
                            if (Regex.IsMatch(name, @"^\d{1,3}$"))
                            {
                                // Progress names the RecentDocs key itself, not the subkey being
                                // read.
                                PathChanged(RecentDocs_key, name);
                                // The decoded text is treated as a file name inside the Recent
                                // folder, so report.txt is checked as <Recent>\report.txt.
                                var str = _helpfulClass.ExtractUnicodeStringFromBinary(sub_key.GetValue(name));
                                if (string.IsNullOrEmpty(str)) continue;
                                if (HelpfulClass.FileExists(string.Format(@"{0}\{1}", recentFolder, str))) continue;
                                // The error carries the subkey, the numeric value name and the
                                // decoded name.
                                _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                                RegErrorTypes.MissingFile,
                                                                sub_key.ToString(), name, str);
                            }
                        }
                        sub_key.Close();
                    }
                    RecentDocs_key.Close();
                }
                catch (Exception)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// No file check is made in this pass: every value name under each subkey of
        /// OpenSavePidlMRU is added as a missing-file error. A failure on one user key makes the
        /// return false, and the loop moves on to the next key.
        /// </summary>
        public bool ScanOpenSaveMRU()
        {
            var returnValue = true;
            const string ScanPath =
                @"software\microsoft\windows\currentversion\explorer\comdlg32\OpenSavePidlMRU";
            var keys = HelpfulClass.GetUsersSubKeyNames(ScanPath);
            foreach (var key in keys)
            {
                try
                {
                    var OpenSavePidlMRU_key = _helpfulClass.OpenRegKey(key);
                    // A user without the key is passed over, and the other users are scanned.
                    if (OpenSavePidlMRU_key == null) continue;
                    var SubKeyNames = OpenSavePidlMRU_key.GetSubKeyNames();
                    foreach (var SubKeyName in SubKeyNames)
                    {
                        RegScannerMasterClass.WaitWhilePause();
                        var sub_key = OpenSavePidlMRU_key.OpenSubKey(SubKeyName);
                        if (sub_key == null) continue;
                        var Names = sub_key.GetValueNames();
                        foreach (var name in Names)
                        {
                            RegScannerMasterClass.WaitWhilePause();
                            PathChanged(sub_key, name);
                            // The key is given here as sub_key.Name, where the other passes use
                            // ToString().
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.UserMRULists, ScanerValue,
                                                            RegErrorTypes.MissingFile, sub_key.Name, name, name);
                        }
                        sub_key.Close();
                    }
                    OpenSavePidlMRU_key.Close();
                }
                catch (Exception)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }
    }
}
