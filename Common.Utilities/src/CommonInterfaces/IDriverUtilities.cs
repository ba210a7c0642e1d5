/*
 * Installs a driver by running a path, and reports whether a named driver is installed and what
 * version it is.
 */
using System.Windows.Interop;

namespace Common.Utilities.CommonInterfaces
{
  internal interface IDriverUtilities
  {
    void InstallDriver(string pathToRun, bool waitForExit);
    bool DriverInstalled(string nameOfDriver);
    string DriverVersion(string nameOfDriver);
  }
}
