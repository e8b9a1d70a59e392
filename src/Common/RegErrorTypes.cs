/*
 * The kinds of error a scan can list; one kind, a missing file.
 */
namespace Common
{
    public enum RegErrorTypes
    {
        MissingFile
    }
}
