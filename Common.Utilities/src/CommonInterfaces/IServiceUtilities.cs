/*
 * Service helpers: install MSMQ, check whether a named service is installed or running, and try to
 * start an application, or start or stop a service, with a bool result.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System.ServiceProcess;

  public interface IServiceUtilities
  {
    void InstallMsmqService();
    bool IsServiceInstalled(string serviceName);
    bool IsServiceRunning(string serviceName);
    void AttemptToStartApplication(string application);
    bool AttemptToStartService(string serviceName);
    bool AttemptToStopService(string serviceName);
  }
}
