/*
 * Names the two filesystem entry kinds, a directory or a file.
 */
namespace CalraNix.Common.Helper
{
    public enum IoType
    {
        Directory,
        File
    }
}
