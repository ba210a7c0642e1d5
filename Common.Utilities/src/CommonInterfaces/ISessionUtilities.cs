/*
 * Detects a Terminal Services session and supplies a WindowsIdentity.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Security.Principal;

  internal interface ISessionUtilities
  {
    bool IsTerminalServerSession();
    WindowsIdentity GetWindowsIdentity();
  }
}
