/*
 * Scans registry startup locations for string values that point to files which cannot be found,
 * and records each such value as a missing-file error. The constructor builds the full path list
 * once: fixed relative paths, then the paths GetUsersSubKeyNames returns for each of them, then
 * the same set under wow6432node, which is added only when both IsWinX64 and Is64BitProcess hold.
 * StartScaning opens each path in turn and hands the key to ScanInvalidFiles, which walks its
 * values, reports progress through PathChanged and adds errors through the shared HelpfulClass
 * instance. The combined result is true only if every path was opened and read without failure.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Common;
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    internal sealed class StartupFiles : BaseScanner
    {
        /// <summary>
        /// Tag written into the start and finish log lines and passed as the second argument of
        /// every error this scanner adds.
        /// </summary>
        private static readonly string ScanerValue = "_StartUp";
        /// <summary>
        /// Instance helper used for opening keys and adding errors; the static HelpfulClass members
        /// are called on the type itself.
        /// </summary>
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();
        /// <summary>
        /// Backing list, left null until ScanPaths first creates it.
        /// </summary>
        private List<string> _scanPaths;

        /// <summary>
        /// Paths are added in a fixed order, so StartScaning visits the eight fixed relative paths
        /// first, then the results of GetUsersSubKeyNames for each of them, then the wow6432node
        /// group.
        /// </summary>
        public StartupFiles(RegScannerMasterClass regScannerMasterClass) : base(regScannerMasterClass)
        {
            ScanPaths.Add(@"software\microsoft\windows\currentversion\run");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\runonce");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\runonceex");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\runservices");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\runservicesonce");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\policies\explorer\run");
            ScanPaths.Add(@"software\microsoft\windows\currentversion\policies\explorer\user shell folders");
            ScanPaths.Add(@"software\microsoft\windows nt\currentversion\winlogon");
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\run"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\runonce"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\runonceex"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\runservices"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\runservicesonce"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\policies\explorer\run"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows\currentversion\policies\explorer\user shell folders"));
            ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\microsoft\windows nt\currentversion\winlogon"));
            // Both conditions must hold; on 32-bit Windows, or in a 32-bit process, the list ends
            // after the user paths.
            if (HelpfulClass.IsWinX64)
            {
                if (HelpfulClass.Is64BitProcess)
                {
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\run");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\runonce");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\runonceex");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\runservices");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\runservicesonce");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\policies\explorer\run");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows\currentversion\policies\explorer\user shell folders");
                    ScanPaths.Add(@"software\wow6432node\microsoft\windows nt\currentversion\winlogon");
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\run"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\runonce"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\runonceex"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\runservices"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\runservicesonce"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\policies\explorer\run"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows\currentversion\policies\explorer\user shell folders"));
                    ScanPaths.AddRange(HelpfulClass.GetUsersSubKeyNames(@"software\wow6432node\microsoft\windows nt\currentversion\winlogon"));
                }
            }
        }

        /// <summary>
        /// Creates the list on first access, so the constructor can add to it without a separate
        /// initialisation step.
        /// </summary>
        private List<string> ScanPaths
        {
            get { return _scanPaths ?? (_scanPaths = new List<string>()); }
        }

        public override string ScannerName
        {
            get { return "StartupFiles"; }
        }

        /// <summary>
        /// Each path is scanned even after an earlier one fails. Because result is combined with
        /// &amp;=, a single false from ScanInvalidFiles, including one for a key that could not be
        /// opened, makes the whole scan report false.
        /// </summary>
        public override bool StartScaning()
        {
            var result = true;
            Logger.Log(@"Starting: " + ScanerValue);
            foreach (var ScanPath in ScanPaths)
            {
                try
                {
                    result &= ScanInvalidFiles(_helpfulClass.OpenRegKey(ScanPath));
                }
                catch (SecurityException)
                {
                }
                catch (Exception)
                {
                    // A SecurityException is swallowed above and leaves result unchanged. Any
                    // other exception, whether from opening or from scanning, marks the scan as
                    // failed.
                    result = false;
                }
            }
            Logger.Log(@"Finished: " + ScanerValue);
            return result;
        }

        /// <summary>
        /// Returns false when the key could not be opened. A failure on one value sets the return
        /// to false, but the loop goes on with the next value, so one unreadable entry does not
        /// hide errors in the rest.
        /// </summary>
        private bool ScanInvalidFiles(RegistryKey key_Startup)
        {
            if (key_Startup == null) return false;
            var returnValue = true;
            var names = key_Startup.GetValueNames();
            foreach (var name in names)
            {
                // Called before each value is read, so any pause it applies falls between values.
                RegScannerMasterClass.WaitWhilePause();
                try
                {
                    var str = key_Startup.GetValue(name) as string;
                    // An empty or non-string value, such as REG_DWORD or binary, names no file and
                    // is skipped.
                    if (string.IsNullOrEmpty(str)) continue;
                    // Progress is reported only for values holding a non-empty string, and it
                    // happens before the file check.
                    PathChanged(key_Startup, name);
                    // If the raw string is not a file, it is split into path and arguments. It is
                    // reported only when GetPathAndArgs returns false, so a command with quoted
                    // arguments whose path exists, a folder, and a setting or bare name that is no
                    // full path are not flagged.
                    if (!HelpfulClass.FileExists(str))
                    {
                        string FilePath;
                        string Arguments;
                        if (!HelpfulClass.GetPathAndArgs(str, out FilePath, out Arguments))
                        {
                            // The error records the key's text and puts the value name in both of
                            // the last two arguments; the value's data is not stored.
                            _helpfulClass.AddNewRegKeyError(ScanersEnum.StartupFiles, ScanerValue, RegErrorTypes.MissingFile, key_Startup.ToString(), name, name);
                        }
                    }
                }
                catch
                {
                    returnValue = false;
                }
            }
            // Exceptions raised while handling a value are caught inside the loop, so they do not
            // skip this close.
            key_Startup.Close();
            return returnValue;
        }
    }
}
