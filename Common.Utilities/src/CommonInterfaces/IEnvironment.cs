/*
 * Reports whether the operating system and the process are 64-bit, and looks up special-folder
 * paths.
 */
namespace Common.Utilities.CommonInterfaces
{
  using static System.Environment;

  internal interface IEnvironment
  {
    bool Is64BitOperatingSystem();
    bool Is64BitProcess();
    string GetFolderPath(SpecialFolder folder);
  }
}
