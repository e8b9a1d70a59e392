/*
 * Holds one listed registry error. The scanner that found it, where the value lives and what to
 * show are all fixed when it is built. The value's data and kind stay unset until Clean reads them
 * from the registry, just before it deletes the value; Restore then writes them back unchanged.
 */
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// One error that a scanner found: a registry value that points at a missing file. Cleaning keeps
    /// the value's data and kind on it, for restoring.
    /// </summary>
    public sealed class RegKeyError
    {
        private readonly ScanersEnum _scaner;
        private readonly string _scanerValue;
        private readonly RegErrorTypes _errorType;
        private readonly string _keyPath;
        private readonly string _valueName;
        private readonly string _displayName;
        /// <summary>
        /// Null until cleaned. Clean reads it unexpanded, so an ExpandString keeps its environment
        /// variables when Restore writes it back.
        /// </summary>
        private object _data;
        /// <summary>
        /// Holds the enum's default until Clean sets it from the registry value's own kind.
        /// </summary>
        private RegistryValueKind _kind;

        public RegKeyError(ScanersEnum scaner, string scanerValue, RegErrorTypes errorType, string keyPath,
                           string valueName, string displayName)
        {
            _scaner = scaner;
            _scanerValue = scanerValue;
            _errorType = errorType;
            _keyPath = keyPath;
            _valueName = valueName;
            _displayName = displayName;
        }

        public ScanersEnum Scaner
        {
            get { return _scaner; }
        }

        public string ScanerValue
        {
            get { return _scanerValue; }
        }

        public RegErrorTypes ErrorType
        {
            get { return _errorType; }
        }

        public string KeyPath
        {
            get { return _keyPath; }
        }

        /// <summary>
        /// An empty name stands for the key's unnamed default value, as the shorter
        /// AddNewRegKeyError overload lists it.
        /// </summary>
        public string ValueName
        {
            get { return _valueName; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public RegistryValueKind Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
    }
}
