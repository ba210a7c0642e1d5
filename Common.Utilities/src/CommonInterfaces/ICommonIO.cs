/*
 * Groups file, directory and path operations behind three read-only properties.
 */
namespace Common.Utilities.CommonInterfaces
{
    internal interface ICommonIo
    {
        IFile File { get; }
        IDirectory Directory { get; }
        IPath Path { get; }
    }
}
