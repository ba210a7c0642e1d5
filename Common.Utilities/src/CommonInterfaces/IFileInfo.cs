/*
 * Reduces file information to a single read-only long Length property.
 */
namespace Common.Utilities.CommonInterfaces
{
  internal interface IFileInfo
  {
    long Length { get; }
  }
}
