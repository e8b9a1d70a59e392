/*
 * Ties each scanner to the master that runs it. PathChanged builds the path the master shows from
 * the key's full name, adding the value name after a backslash, such as
 * HKEY_LOCAL_MACHINE\software\microsoft\windows\currentversion\run\Gone.
 */
using Microsoft.Win32;

namespace RegistryCleaner.Scaners
{
    /// <summary>
    /// A scanner that RegScannerMasterClass runs; it reports its progress through the master.
    /// </summary>
    internal abstract class BaseScanner
    {
        private readonly RegScannerMasterClass _regScannerMasterClass;

        protected BaseScanner(RegScannerMasterClass regScannerMasterClass)
        {
            _regScannerMasterClass = regScannerMasterClass;
        }

        protected RegScannerMasterClass RegScannerMasterClass
        {
            get { return _regScannerMasterClass; }
        }

        public abstract string ScannerName { get; }

        /// <summary>
        /// Called on the master's thread, once for each scan, in the order Scan lists the scanners.
        /// </summary>
        public abstract bool StartScaning();

        protected void PathChanged(RegistryKey key, string valueName)
        {
            RegScannerMasterClass.OnScaningPathChanged(key.Name + "\\" + valueName);
        }

        protected void PathChanged(RegistryKey key)
        {
            RegScannerMasterClass.OnScaningPathChanged(key.Name);
        }
    }
}
