/*
 * Tests HelpfulClass against the files and keys that RegistryTest makes. It covers splitting a
 * command into file and arguments, opening a key by full or local-machine path, finding the users
 * that have a path, refusing a duplicate error, and reading a string out of binary data.
 */
using System.Text;
using Common;
using Microsoft.Win32;
using Xunit;

namespace RegistryCleaner.Tests
{
    public class HelpfulClassTests : RegistryTest
    {
        private readonly HelpfulClass _helpfulClass = new HelpfulClass();

        [Fact]
        public void GetPathAndArgsSplitsAQuotedOrPlainFileFromItsArguments()
        {
            string file;
            string arguments;
            // A quoted file runs to its closing quote; the rest, trimmed, becomes the arguments.
            Assert.True(HelpfulClass.GetPathAndArgs("\"" + Existing + "\" -a b", out file, out arguments));
            Assert.Equal(Existing, file);
            Assert.Equal("-a b", arguments);
            // Unquoted, the file ends at the first space.
            Assert.True(HelpfulClass.GetPathAndArgs(Existing + " -a b", out file, out arguments));
            Assert.Equal(Existing, file);
            Assert.Equal("-a b", arguments);
            // A full path that is neither a file nor a folder gives false. With no space, the
            // whole text is the file and the arguments are empty.
            Assert.False(HelpfulClass.GetPathAndArgs(Missing, out file, out arguments));
            Assert.Equal("", arguments);
        }

        [Fact]
        public void OpenRegKeyOpensUnderANamedHiveInAnyCaseElseUnderLocalMachine()
        {
            var user = UserKey(@"software\test");
            var machine = Key(Registry.LocalMachine, @"software\registrycleanertest");
            // A lower-cased full name still opens, because hive prefixes are compared without
            // regard to case.
            Assert.Equal(user.Name, _helpfulClass.OpenRegKey(user.Name.ToLowerInvariant()).Name);
            // A path with no hive prefix is opened under HKEY_LOCAL_MACHINE.
            Assert.Equal(machine.Name, _helpfulClass.OpenRegKey(@"software\registrycleanertest").Name);
            // A missing subkey gives null rather than an exception.
            Assert.Null(_helpfulClass.OpenRegKey(@"software\registrycleanertest\none"));
        }

        [Fact]
        public void GetUsersSubKeyNamesListsOnlyTheUsersThatHaveThePath()
        {
            var key = UserKey(@"appevents\schemes\apps");
            Key(Registry.Users, "s-1-5-21-2000");
            // The HKEY_CURRENT_USER prefix is dropped and each user's name is put in front. The
            // second user lacks the path and is left out.
            Assert.Equal(new[] { key.Name }, HelpfulClass.GetUsersSubKeyNames(@"HKEY_CURRENT_USER\AppEvents\Schemes\Apps"));
        }

        [Fact]
        public void AddNewRegKeyErrorRefusesAKeyPathAndValueNameListedAlready()
        {
            Assert.True(_helpfulClass.AddNewRegKeyError(ScanersEnum.StartupFiles, "_StartUp", RegErrorTypes.MissingFile,
                                                        @"HKEY_LOCAL_MACHINE\run", "Old", "Old"));
            // The same key path and value name from another scanner is refused, and the first
            // entry stays as it was.
            Assert.False(_helpfulClass.AddNewRegKeyError(ScanersEnum.SystemDrivers, "_SystemDrivers",
                                                         RegErrorTypes.MissingFile, @"HKEY_LOCAL_MACHINE\run", "Old",
                                                         "Other"));
            Assert.True(_helpfulClass.AddNewRegKeyError(ScanersEnum.StartupFiles, "_StartUp", RegErrorTypes.MissingFile,
                                                        @"HKEY_LOCAL_MACHINE\run", "New", "New"));
            Assert.Equal(2, HelpfulClass.RegKeyErrors.Count);
        }

        [Fact]
        public void ExtractUnicodeStringFromBinaryReadsUpToTheFirstZeroOfBinaryValuesOnly()
        {
            // Everything after the first zero character, here b.lnk, is dropped.
            Assert.Equal("a.txt", _helpfulClass.ExtractUnicodeStringFromBinary(Encoding.Unicode.GetBytes("a.txt\0b.lnk")));
            // A string, not a byte array, gives null.
            Assert.Null(_helpfulClass.ExtractUnicodeStringFromBinary("a.txt"));
        }
    }
}
