namespace Common
{
    /// <summary>
    /// The shell's folder ids; each equals Environment.SpecialFolder's value for that folder.
    /// </summary>
    public enum CSIDL
    {
        Fonts = 0x14
    }
}
