/*
 * Checks each scanner against keys that the test creates, comparing what a scan lists as key path
 * and value name. It also checks the order of the scan's events and that a paused scan waits and
 * refuses a second start. The Winlogon, font, help file and MuiCache cases show which values are
 * not listed: settings, bare names found elsewhere, and folders.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Common;
using Microsoft.Win32;
using Xunit;

namespace RegistryCleaner.Tests
{
    public class ScanTests : RegistryTest
    {
        [Fact]
        public void StartupEntryWhoseFileIsMissingIsListedButNoSettingNameOrFolder()
        {
            var key = Key(Registry.LocalMachine, RunKey);
            key.SetValue("Gone", Missing);
            // Existing files, whether plain or quoted with arguments, are not listed.
            key.SetValue("Here", Existing);
            key.SetValue("Quoted", "\"" + Existing + "\" /arg");
            var winlogon = Key(Registry.LocalMachine, @"software\microsoft\windows nt\currentversion\winlogon");
            // None of these Winlogon values is listed. A DWord names no file, a bare shell name is
            // left for Windows to find, and Userinit's file ends at its comma.
            winlogon.SetValue("AutoRestartShell", 1, RegistryValueKind.DWord);
            winlogon.SetValue("Shell", "explorer.exe");
            winlogon.SetValue("Userinit", Existing + ",");
            // A folder counts as present, because GetPathAndArgs also accepts an existing
            // directory.
            winlogon.SetValue("Folder", Path.GetDirectoryName(Existing));
            Assert.Equal(new[] { key.Name + "|Gone" }, Scan());
        }

        [Fact]
        public void DriverWhoseFileIsMissingIsListed()
        {
            var key = Key(Registry.LocalMachine, @"system\currentcontrolset\services");
            key.SetValue("Gone", Missing);
            key.SetValue("Here", Existing);
            Assert.Equal(new[] { key.Name + "|Gone" }, Scan());
        }

        [Fact]
        public void FontFoundNeitherAsGivenNorInTheFontsFolderIsListed()
        {
            var key = Key(Registry.LocalMachine, @"software\microsoft\windows nt\currentversion\fonts");
            // A bare font name is listed once it is not found in the fonts folder either.
            key.SetValue("Gone (TrueType)", "gone-font.ttf");
            key.SetValue("Here (TrueType)", Existing);
            Assert.Equal(new[] { key.Name + "|Gone (TrueType)" }, Scan());
        }

        [Fact]
        public void UsersOpenSaveHistoryAndMissingRecentDocumentsAreListed()
        {
            var openSave = UserKey(@"software\microsoft\windows\currentversion\explorer\comdlg32\OpenSavePidlMRU\txt");
            // Open/save history entries are listed whatever their data holds.
            openSave.SetValue("0", new byte[] { 1, 2 });
            var recent = UserKey(@"software\microsoft\windows\currentversion\explorer\RecentDocs\.txt");
            recent.SetValue("0", Encoding.Unicode.GetBytes("gone.txt\0"));
            // Mono's Recent folder is an empty string, so a name is looked for from the root.
            recent.SetValue("1", Encoding.Unicode.GetBytes(Existing.TrimStart('/') + "\0"));
            // The existing recent document and MRUListEx are passed over; only gone.txt's entry is
            // listed.
            recent.SetValue("MRUListEx", new byte[] { 0, 0 });
            // The history comes first, the order in which that scanner adds its errors.
            Assert.Equal(new[] { openSave.Name + "|0", recent.Name + "|0" }, Scan());
        }

        [Fact]
        public void SoundSchemeEntryWhoseFileIsMissingIsListed()
        {
            var current = UserKey(@"AppEvents\Schemes\Apps\.Default\SystemAsterisk\.Current");
            // An empty value name is the key's default, so the listed entry shows nothing after
            // the bar.
            current.SetValue("", Missing);
            UserKey(@"AppEvents\Schemes\Apps\.Default\SystemAsterisk\.Default").SetValue("", Existing);
            // Only .Current is listed; the .Default entry names an existing file.
            Assert.Equal(new[] { current.Name + "|" }, Scan());
        }

        [Fact]
        public void HelpFileMissingFromItsFolderIsListed()
        {
            var key = Key(Registry.LocalMachine, @"software\microsoft\windows\currentversion\explorer\helpfiles");
            // Each value name is a file looked for in the folder its data names. here.exe exists
            // there and gone.hlp does not.
            key.SetValue("here.exe", Path.GetDirectoryName(Existing));
            key.SetValue("gone.hlp", Path.GetDirectoryName(Existing));
            Assert.Equal(new[] { key.Name + "|gone.hlp" }, Scan());
        }

        [Fact]
        public void MuiCacheEntryWhoseFileIsMissingIsListedByItsFileName()
        {
            var key = UserKey(@"software\classes\local settings\software\microsoft\windows\shell\MuiCache");
            // Slashes become backslashes; here the value name itself is the file's path.
            var gone = Missing.Replace('/', '\\');
            key.SetValue(gone, "Gone");
            key.SetValue(Existing.Replace('/', '\\'), "Here");
            // LangID is not a path and is passed over.
            key.SetValue("LangID", new byte[] { 9, 4 });
            Assert.Equal(new[] { key.Name + "|" + gone }, Scan());
            // DisplayName holds only the file name of the missing path.
            Assert.Equal("gone.exe", HelpfulClass.RegKeyErrors[0].DisplayName);
        }

        [Fact]
        public void ScanReportsItsScanersAndPathsBetweenItsStates()
        {
            var key = Key(Registry.LocalMachine, RunKey);
            key.SetValue("Gone", Missing);
            var events = new List<string>();
            Master.ScaningStateChanged += working => events.Add("working " + working);
            Master.ScaningScanerChanged += scaner => events.Add(scaner.ToString());
            Master.ScaningPathChanged += path => events.Add(path);
            Scan();
            // The listed value's path is the only one reported, and it comes between its scanner's
            // name and the next scanner's name.
            Assert.Equal(new[]
            {
                "working True", "StartupFiles", key.Name + @"\Gone", "SystemDrivers", "UserMRULists", "WindowsFonts",
                "WindowsHelpFiles", "WindowsSounds", "working False"
            }, events);
        }

        [Fact]
        public void PausedScanCompletesOnlyAfterResumeAndRefusesASecondStart()
        {
            Key(Registry.LocalMachine, RunKey).SetValue("Gone", Missing);
            var complited = new ManualResetEvent(false);
            Master.ScaningComplited += () => complited.Set();
            // Paused before the start, so the scan's thread waits at the gate and cannot complete.
            Master.Pause();
            Assert.True(Master.StartScaning());
            Assert.False(complited.WaitOne(500));
            // The paused scan still counts as running, so a second start is refused.
            Assert.False(Master.StartScaning());
            Master.Resume();
            // Resuming lets the waiting scan run on to completion.
            Assert.True(complited.WaitOne(60000));
        }
    }
}
