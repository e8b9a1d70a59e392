namespace Common
{
    /// <summary>
    /// The scanners, each named as its ScannerName.
    /// </summary>
    public enum ScanersEnum
    {
        StartupFiles,
        SystemDrivers,
        UserMRULists,
        WindowsFonts,
        WindowsHelpFiles,
        WindowsSounds
    }
}
