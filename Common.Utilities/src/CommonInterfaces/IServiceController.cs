/*
 * Instance interface that mirrors System.ServiceProcess.ServiceController, with the
 * dependent-service arrays and GetDevices or GetServices returning IServiceController instead of
 * ServiceController. In ServiceController, Start, Stop, Pause and Continue only send the request,
 * so callers that need the new state use WaitForStatus.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;
  using System.ServiceProcess;

  internal interface IServiceController
  {
    bool CanPauseAndContinue { get; }

    bool CanShutdown { get; }

    bool CanStop { get; }

    IServiceController[] DependentServices { get; }

    string DisplayName { get; set; }

    string MachineName { get; set; }

    SafeHandle ServiceHandle { get; }

    string ServiceName { get; set; }

    IServiceController[] ServicesDependedOn { get; }

    ServiceType ServiceType { get; }

    /// <summary>
    /// In ServiceController, Status holds the value read last and changes only after Refresh is
    /// called.
    /// </summary>
    ServiceControllerStatus Status { get; }


    IServiceController[] GetDevices();

    IServiceController[] GetDevices(string machineName);

    IServiceController[] GetServices();

    IServiceController[] GetServices(string machineName);

    void Close();

    void Continue();

    void ExecuteCommand(int command);

    void Pause();

    void Refresh();

    void Start();

    void Start(string[] args);

    void Stop();

    void WaitForStatus(ServiceControllerStatus desiredStatus);

    /// <summary>
    /// In ServiceController, this overload throws a timeout exception if the desired status is not
    /// reached within the timeout, while the overload without a timeout can wait forever.
    /// </summary>
    void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);

    void Dispose(bool disposing);

  }
}
