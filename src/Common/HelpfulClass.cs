using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// Registry, file and path helpers of the scanners, and the list of errors that they find.
    /// </summary>
    public class HelpfulClass
    {
        private const string CurrentUserPrefix = @"HKEY_CURRENT_USER\";
        private static readonly List<RegKeyError> _regKeyErrors = new List<RegKeyError>();
        private static readonly RegistryKey[] Hives =
        {
            Registry.LocalMachine, Registry.Users, Registry.CurrentUser, Registry.ClassesRoot, Registry.CurrentConfig
        };

        /// <summary>
        /// The errors found by the last scan, shared by every HelpfulClass.
        /// </summary>
        public static List<RegKeyError> RegKeyErrors
        {
            get { return _regKeyErrors; }
        }

        public static bool IsWinX64
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        public static bool FileExists(string path)
        {
            return File.Exists(Environment.ExpandEnvironmentVariables(path));
        }

        /// <summary>
        /// Splits a command line into its file and arguments: a quoted file runs to its closing
        /// quote, an unquoted one to the first space or comma (Userinit lists its files so). Returns
        /// false only where that file is a full path that exists neither as a file nor as a folder:
        /// a bare name is looked up by Windows, and a setting names no file.
        /// </summary>
        public static bool GetPathAndArgs(string command, out string filePath, out string arguments)
        {
            var text = command.Trim();
            var quoted = text.StartsWith("\"");
            var end = quoted ? text.IndexOf('"', 1) : text.IndexOfAny(new[] { ' ', ',' });
            if (end < 0) end = text.Length;
            filePath = quoted ? text.Substring(1, end - 1) : text.Substring(0, end);
            arguments = end < text.Length ? text.Substring(end + 1).Trim() : string.Empty;
            var path = Environment.ExpandEnvironmentVariables(filePath);
            return !Path.IsPathRooted(path) || File.Exists(path) || Directory.Exists(path);
        }

        public static string GetSpecialFolderPath(CSIDL folder)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)folder);
        }

        /// <summary>
        /// For each user key under HKEY_USERS, the full name of its copy of path, where that copy
        /// exists.
        /// </summary>
        public static List<string> GetUsersSubKeyNames(string path)
        {
            if (path.StartsWith(CurrentUserPrefix, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(CurrentUserPrefix.Length);
            var result = new List<string>();
            foreach (var user in Registry.Users.GetSubKeyNames())
            {
                using (var key = Registry.Users.OpenSubKey(user + "\\" + path))
                {
                    if (key != null) result.Add(key.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a key by its full name, or by a path relative to HKEY_LOCAL_MACHINE, writable where
        /// asked; null where it does not exist.
        /// </summary>
        public RegistryKey OpenRegKey(string path, bool writable = false)
        {
            foreach (var hive in Hives)
            {
                if (path.StartsWith(hive.Name + "\\", StringComparison.OrdinalIgnoreCase))
                    return hive.OpenSubKey(path.Substring(hive.Name.Length + 1), writable);
            }
            return Registry.LocalMachine.OpenSubKey(path, writable);
        }

        /// <summary>
        /// Lists an error on the key's unnamed default value.
        /// </summary>
        public bool AddNewRegKeyError(ScanersEnum scaner, string scanerValue, RegErrorTypes errorType, string keyPath,
                                      string displayName)
        {
            return AddNewRegKeyError(scaner, scanerValue, errorType, keyPath, string.Empty, displayName);
        }

        /// <summary>
        /// Lists an error; false, adding nothing, where that key path and value name are listed.
        /// </summary>
        public bool AddNewRegKeyError(ScanersEnum scaner, string scanerValue, RegErrorTypes errorType, string keyPath,
                                      string valueName, string displayName)
        {
            foreach (var error in RegKeyErrors)
            {
                if (string.Equals(error.KeyPath, keyPath, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(error.ValueName, valueName, StringComparison.OrdinalIgnoreCase)) return false;
            }
            RegKeyErrors.Add(new RegKeyError(scaner, scanerValue, errorType, keyPath, valueName, displayName));
            return true;
        }

        /// <summary>
        /// The UTF-16 string at the start of a binary value, up to its first zero character; null
        /// for any other value.
        /// </summary>
        public string ExtractUnicodeStringFromBinary(object value)
        {
            var bytes = value as byte[];
            if (bytes == null) return null;
            var text = Encoding.Unicode.GetString(bytes);
            var end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}
