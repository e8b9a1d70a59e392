using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegistryCleaner.Tests
{
    /// <summary>
    /// Gives a test a master, a file that exists and one that does not, and keys in the store, which
    /// it removes again.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string User = "s-1-5-21-1000";
        protected const string RunKey = @"software\microsoft\windows\currentversion\run";
        protected readonly RegScannerMasterClass Master = new RegScannerMasterClass();
        protected readonly string Existing;
        protected readonly string Missing;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<Tuple<RegistryKey, string>> _keys = new List<Tuple<RegistryKey, string>>();
        private ManualResetEvent _done;

        protected RegistryTest()
        {
            Directory.CreateDirectory(_folder);
            Existing = Path.Combine(_folder, "here.exe");
            Missing = Path.Combine(_folder, "gone.exe");
            File.WriteAllText(Existing, "");
        }

        protected RegistryKey Key(RegistryKey hive, string path)
        {
            _keys.Add(Tuple.Create(hive, path));
            return hive.CreateSubKey(path);
        }

        protected RegistryKey UserKey(string path)
        {
            return Key(Registry.Users, User + "\\" + path);
        }

        /// <summary>
        /// Starts an operation of the master and waits until it completes.
        /// </summary>
        protected void Run(Func<bool> start)
        {
            if (_done == null)
            {
                // Subscribed after the test's own handlers, so that they have run when Run returns.
                _done = new ManualResetEvent(false);
                Master.ScaningComplited += () => _done.Set();
                Master.CleaningComplited += () => _done.Set();
                Master.RestoringComplited += () => _done.Set();
            }
            _done.Reset();
            Assert.True(start());
            Assert.True(_done.WaitOne(60000));
        }

        /// <summary>
        /// Scans and returns the errors as key path and value name.
        /// </summary>
        protected string[] Scan()
        {
            Run(Master.StartScaning);
            return HelpfulClass.RegKeyErrors.Select(error => error.KeyPath + "|" + error.ValueName).ToArray();
        }

        public void Dispose()
        {
            foreach (var key in _keys) key.Item1.DeleteSubKeyTree(key.Item2, false);
            Registry.Users.DeleteSubKeyTree(User, false);
            Directory.Delete(_folder, true);
            HelpfulClass.RegKeyErrors.Clear();
        }
    }
}
