/*
 * Turns WOW64 file-system redirection off and back on, and Revert takes the pointer that Disable
 * filled.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System;

  internal interface IInterops
  {
    bool DisableWow64FsRedirection(ref IntPtr ptr);
    bool RevertWow64FsRedirection(IntPtr ptr);
  }
}
