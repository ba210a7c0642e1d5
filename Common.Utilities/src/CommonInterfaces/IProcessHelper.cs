/*
 * Starts processes, exits the environment with a code, sleeps the thread, and checks elevation.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.Diagnostics;

  internal interface IProcessHelper
  {
    IProcess StartNewProcess(ProcessStartInfo startInfo);
    void EnvironmentExit(int resultCode);
    void ThreadSleep(int milliseconds);
    bool IsProcessElevated();
  }
}
