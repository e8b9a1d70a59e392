/*
 * Declares the callback signatures for cleaning, restoring and scanning: each kind has a
 * no-argument completion delegate, a state delegate taking a working flag, and a delegate that
 * passes the current key path, path or scanner.
 */
namespace RegistryCleaner {
    public delegate void CleaningComplitedDelegate();
    public delegate void CleaningRegKeyChangedDelegate(string KeyPath);
    public delegate void CleaningStateChangedDelegate(bool IsOnWorkingState);
    public delegate void RestoringComplitedDelegate();
    public delegate void RestoringRegKeyChangedDelegate(string KeyPath);
    public delegate void RestoringStateChangedDelegate(bool IsOnWorkingState);
    public delegate void ScaningComplitedDelegate();
    public delegate void ScaningPathChangedDelegate(string Path);
    public delegate void ScaningScanerChangedDelegate(Common.ScanersEnum CurrentWorkingScaner);
    public delegate void ScaningStateChangedDelegate(bool IsOnWorkingState);
}
