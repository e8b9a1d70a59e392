/*
 * Checks that clean deletes each listed value and restore brings it back with its kind. It also
 * checks that a value removed between scan and clean is neither cleaned nor restored. The tests
 * build keys through RegistryTest, run the master's operations one after another through Run, and
 * read the store afresh through the Now properties.
 */
using System;
using System.Collections.Generic;
using Common;
using Microsoft.Win32;
using Xunit;

namespace RegistryCleaner.Tests
{
    public class CleanRestoreTests : RegistryTest
    {
        // Under Mono, closing any handle of a key, as the scanners and the master do, ends the others.
        private static RegistryKey RunKeyNow
        {
            get { return Registry.LocalMachine.OpenSubKey(RunKey); }
        }

        private const string HistoryKey = @"software\microsoft\windows\currentversion\explorer\comdlg32\OpenSavePidlMRU\txt";

        private static RegistryKey HistoryNow
        {
            get { return Registry.Users.OpenSubKey(User + "\\" + HistoryKey); }
        }

        [Fact]
        public void CleanDeletesTheListedValuesAndRestorePutsThemBackWithTheirKinds()
        {
            // Points at a folder that does not exist, so the Expand value, once its variable is
            // expanded, names a missing file.
            Environment.SetEnvironmentVariable("REGISTRYCLEANER_TEST", "/nowhere");
            var key = Key(Registry.LocalMachine, RunKey);
            key.SetValue("Here", Existing);
            key.SetValue("String", Missing);
            key.SetValue("Expand", @"%REGISTRYCLEANER_TEST%\gone.exe", RegistryValueKind.ExpandString);
            var history = UserKey(HistoryKey);
            // An open/save history entry, which the scan lists whatever its data.
            history.SetValue("0", new byte[] { 1, 2 });
            var cleaned = new List<string>();
            Master.CleaningRegKeyChanged += path => cleaned.Add(path);
            // Three errors: String and Expand in the run key, and the history entry. Here names an
            // existing file and is not listed.
            Assert.Equal(3, Scan().Length);
            Run(Master.StartCleaning);
            // Clean follows the list's order, so the two run values come before the history entry.
            Assert.Equal(new[] { key.Name, key.Name, history.Name }, cleaned);
            Assert.Equal(new[] { "Here" }, RunKeyNow.GetValueNames());
            Assert.Empty(HistoryNow.GetValueNames());
            Assert.Empty(HelpfulClass.RegKeyErrors);
            Run(Master.StartRestoring);
            key = RunKeyNow;
            // String comes back as a String, and Expand below as its unexpanded ExpandString text.
            // This shows that Clean kept both the raw data and the kind.
            Assert.Equal(Missing, key.GetValue("String"));
            Assert.Equal(RegistryValueKind.String, key.GetValueKind("String"));
            Assert.Equal(@"%REGISTRYCLEANER_TEST%\gone.exe",
                         key.GetValue("Expand", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Expand"));
            Assert.Equal(new byte[] { 1, 2 }, HistoryNow.GetValue("0"));
            Assert.Equal(RegistryValueKind.Binary, HistoryNow.GetValueKind("0"));
        }

        [Fact]
        public void CleanPassesOverAValueGoneSinceTheScanAndRestoreThenChangesNothing()
        {
            var key = Key(Registry.LocalMachine, RunKey);
            key.SetValue("Gone", Missing);
            var events = new List<string>();
            Master.CleaningRegKeyChanged += path => events.Add("cleaned " + path);
            Master.RestoringStateChanged += working => events.Add("restoring " + working);
            Master.RestoringRegKeyChanged += path => events.Add("restored " + path);
            Scan();
            // Deleted after the scan and before the clean, so Clean reads no data and skips this
            // error.
            Registry.LocalMachine.OpenSubKey(RunKey, true).DeleteValue("Gone");
            Run(Master.StartCleaning);
            // The skipped error stays listed and never reaches the cleaned list.
            Assert.Single(HelpfulClass.RegKeyErrors);
            Run(Master.StartRestoring);
            Assert.Empty(RunKeyNow.GetValueNames());
            // Restore still reports both of its states but no restored key, and no cleaned event
            // was raised either.
            Assert.Equal(new[] { "restoring True", "restoring False" }, events);
        }
    }
}
