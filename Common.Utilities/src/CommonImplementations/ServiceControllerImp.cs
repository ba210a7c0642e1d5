/*
 * Wraps System.ServiceProcess.ServiceController behind IServiceController and tolerates having no
 * controller. The parameterless constructor leaves the held controller null. Such an instance
 * reports false for every Can property, null names and handle, Win32OwnProcess, Stopped and empty
 * dependency arrays, and it skips every command. It still works as a factory for GetDevices and
 * GetServices, which wrap each controller they find in a new ServiceControllerImp. The other
 * constructors hold a controller for a named service, optionally on another machine, or one
 * already obtained.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class ServiceControllerImp : IServiceController
    {
        /// <summary>
        /// Null only after the parameterless constructor or when a null controller was passed in.
        /// Being readonly, it keeps its value after Dispose.
        /// </summary>
        private readonly ServiceController _serviceController;

        public ServiceControllerImp()
        {
        }

        /// <summary>
        /// Does not contact the service. A missing service shows up as InvalidOperationException
        /// when a member such as Status is first used.
        /// </summary>
        public ServiceControllerImp(string name)
        {
            _serviceController = new ServiceController(name);
        }

        /// <summary>
        /// The machineName argument picks the computer; "." refers to the local one.
        /// </summary>
        public ServiceControllerImp(string name, string machineName)
        {
            _serviceController = new ServiceController(name, machineName);
        }

        /// <summary>
        /// Used by the collection members to wrap the controllers the framework returns.
        /// </summary>
        public ServiceControllerImp(ServiceController controller)
        {
            _serviceController = controller;
        }

        /// <summary>
        /// Each Can property short-circuits to false without a controller, so the controller is
        /// never touched then.
        /// </summary>
        public bool CanPauseAndContinue
        {
            get { return _serviceController != null && _serviceController.CanPauseAndContinue; }
        }

        public bool CanShutdown
        {
            get { return _serviceController != null && _serviceController.CanShutdown; }
        }

        public bool CanStop
        {
            get { return _serviceController != null && _serviceController.CanStop; }
        }

        /// <summary>
        /// Returns an empty array, never null, when there is no controller. Otherwise each
        /// dependent service is wrapped in turn.
        /// </summary>
        public IServiceController[] DependentServices
        {
            get
            {
                var deviceList = new System.Collections.Generic.List<IServiceController>();
                if (_serviceController != null)
                {
                    deviceList.AddRange(
                        _serviceController.DependentServices.Select(d => (IServiceController) new ServiceControllerImp(d)));
                }
                return deviceList.ToArray();
            }
        }

        /// <summary>
        /// Setting a name makes the controller refer to a different service; it does not rename the
        /// service. Without a controller the value is dropped.
        /// </summary>
        public string DisplayName
        {
            get { return _serviceController == null ? null : _serviceController.DisplayName; }
            set
            {
                if (_serviceController != null)
                {
                    _serviceController.DisplayName = value;
                }
            }
        }

        /// <summary>
        /// Changing the machine points the controller at that computer's service of the same name.
        /// </summary>
        public string MachineName
        {
            get { return _serviceController == null ? null : _serviceController.MachineName; }
            set
            {
                if (_serviceController != null)
                {
                    _serviceController.MachineName = value;
                }
            }
        }

        public SafeHandle ServiceHandle
        {
            get { return _serviceController == null ? null : _serviceController.ServiceHandle; }
        }

        public string ServiceName
        {
            get { return _serviceController == null ? null : _serviceController.ServiceName; }
            set
            {
                if (_serviceController != null)
                {
                    _serviceController.ServiceName = value;
                }
            }
        }

        public IServiceController[] ServicesDependedOn
        {
            get
            {
                var deviceList = new System.Collections.Generic.List<IServiceController>();
                if (_serviceController != null)
                {
                    deviceList.AddRange(
                        _serviceController.ServicesDependedOn.Select(d => (IServiceController) new ServiceControllerImp(d)));
                }
                return deviceList.ToArray();
            }
        }

        /// <summary>
        /// Without a controller, Win32OwnProcess is a fixed fallback, not a value read from any
        /// service.
        /// </summary>
        public ServiceType ServiceType
        {
            get { return _serviceController == null ? ServiceType.Win32OwnProcess : _serviceController.ServiceType; }
        }

        /// <summary>
        /// With a controller, the framework caches this value, so it stays stale after Start or
        /// Stop until Refresh is called.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get { return _serviceController == null ? ServiceControllerStatus.Stopped : _serviceController.Status; }
        }

        /// <summary>
        /// Lists the device driver services on this machine, each one wrapped. Any held controller
        /// is ignored.
        /// </summary>
        public IServiceController[] GetDevices()
        {
            var deviceList = new System.Collections.Generic.List<IServiceController>();
            deviceList.AddRange(ServiceController.GetDevices().Select(d => (IServiceController) new ServiceControllerImp(d)));
            return deviceList.ToArray();
        }

        public IServiceController[] GetDevices(string machineName)
        {
            var deviceList = new System.Collections.Generic.List<IServiceController>();
            deviceList.AddRange(ServiceController.GetDevices(machineName).Select(d => (IServiceController) new ServiceControllerImp(d)));
            return deviceList.ToArray();
        }

        /// <summary>
        /// Goes through LocalServices, so a runtime without a service control manager yields an
        /// empty array instead of an exception.
        /// </summary>
        public IServiceController[] GetServices()
        {
            var deviceList = new System.Collections.Generic.List<IServiceController>();
            deviceList.AddRange(LocalServices().Select(d => (IServiceController) new ServiceControllerImp(d)));
            return deviceList.ToArray();
        }

        /// <summary>
        /// Calls ServiceController.GetServices(machineName) directly, so the
        /// NotImplementedException fallback of LocalServices does not apply here.
        /// </summary>
        public IServiceController[] GetServices(string machineName)
        {
            var deviceList = new System.Collections.Generic.List<IServiceController>();
            deviceList.AddRange(ServiceController.GetServices(machineName).Select(d => (IServiceController)new ServiceControllerImp(d)));
            return deviceList.ToArray();
        }

        /// <summary>
        /// The services of this machine. Mono has no service control manager outside Windows (its
        /// ServiceController.GetServices throws NotImplementedException): there no service is
        /// installed.
        /// </summary>
        private static ServiceController[] LocalServices()
        {
            try
            {
                return ServiceController.GetServices();
            }
            catch (NotImplementedException)
            {
                return new ServiceController[0];
            }
        }

        public void Close()
        {
            if (_serviceController != null)
            {
                _serviceController.Close();
            }
        }

        public void Continue()
        {
            if (_serviceController != null)
            {
                _serviceController.Continue();
            }
        }

        /// <summary>
        /// Sends a custom control code to the service's OnCustomCommand handler.
        /// </summary>
        public void ExecuteCommand(int command)
        {
            if (_serviceController != null)
            {
                _serviceController.ExecuteCommand(command);
            }
        }

        public void Pause()
        {
            if (_serviceController != null)
            {
                _serviceController.Pause();
            }
        }

        /// <summary>
        /// Clears the cached Status so the next read queries the service again.
        /// </summary>
        public void Refresh()
        {
            if (_serviceController != null)
            {
                _serviceController.Refresh();
            }
        }

        /// <summary>
        /// Returns once the start request is sent, not when the service is running; use
        /// WaitForStatus(Running) to wait for it.
        /// </summary>
        public void Start()
        {
            if (_serviceController != null)
            {
                _serviceController.Start();
            }
        }

        /// <summary>
        /// These arguments reach the service's OnStart.
        /// </summary>
        public void Start(string[] args)
        {
            if (_serviceController != null)
            {
                _serviceController.Start(args);
            }
        }

        /// <summary>
        /// The framework stops dependent services before this one. The call returns before the
        /// service has finished stopping.
        /// </summary>
        public void Stop()
        {
            if (_serviceController != null)
            {
                _serviceController.Stop();
            }
        }

        /// <summary>
        /// Blocks with no time limit until the status is reached. Without a controller it returns
        /// at once, whatever status was asked for.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            if (_serviceController != null)
            {
                _serviceController.WaitForStatus(desiredStatus);
            }
        }

        /// <summary>
        /// Throws System.ServiceProcess.TimeoutException when the status is not reached within the
        /// timeout.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (_serviceController != null)
            {
                _serviceController.WaitForStatus(desiredStatus, timeout);
            }
        }

        /// <summary>
        /// The disposing flag is ignored, and the held controller is disposed but not cleared.
        /// </summary>
        public void Dispose(bool disposing)
        {
            _serviceController?.Dispose();
        }
    }
}
