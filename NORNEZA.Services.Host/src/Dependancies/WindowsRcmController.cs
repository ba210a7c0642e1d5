/*
 * Starts, stops and restarts the hosted service with values read fresh from settings, and picks a
 * free port when the port mode is dynamic. HandleSessionChange maps session messages to a start,
 * along with the DNS check timer, or to a stop that closes the device connection first.
 * RestartService is a stop then a start, so it picks up settings written just before it is called.
 * HandleDynamicPortAssignment writes the chosen port back to settings and returns whether a free
 * one was found.
 */
using NORNEZA.Services.Host.Helpers;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.CommonInterfaces;

namespace NORNEZA.Services.Host.Dependancies
{
    using System.Windows.Forms;
    using Common.Utilities.Ioc;
    using NORNEZA.Services.Interfaces;
    internal class WindowsRcmController : IRcmController
    {
        private readonly IRcmServiceHost _rcmServiceHost;
        private readonly IRcmSettings _rcmSettings;
        private readonly IPrebuiltTransactions _communications;
        private readonly IPortUtilities _portUtilities;

        /// <summary>
        /// Resolves every dependency from the container; the other constructor takes them as
        /// arguments.
        /// </summary>
        public WindowsRcmController()
        {
            _rcmServiceHost = Container.Get<IRcmServiceHost>();
            _rcmSettings = Container.Get<IRcmSettings>();
            _communications = Container.Get<IPrebuiltTransactions>();
            _portUtilities = Container.Get<IPortUtilities>();
        }

        public WindowsRcmController(IRcmServiceHost rcmServiceHost, IRcmSettings rcmSettings, IPrebuiltTransactions communications, IPortUtilities portUtilities)
        {
            _rcmServiceHost = rcmServiceHost;
            _rcmSettings = rcmSettings;
            _communications = communications;
            _portUtilities = portUtilities;
        }

        public void HandleSessionChange(int messageParam, ref Timer dnsCheckTimer)
        {
            // Messages not listed, such as WtsSessionRemoteControl, match no case and do nothing.
            switch ((Enums.WtsMessage)(messageParam))
            {
                case Enums.WtsMessage.WtsConsoleConnect:
                case Enums.WtsMessage.WtsRemoteConnect:
                case Enums.WtsMessage.WtsSessionLogon: 
                case Enums.WtsMessage.WtsSessionUnlock:
                // Repeated connect, logon or unlock messages do not start a service that is
                // already running.
                if (!_rcmServiceHost.ServiceIsRunning)
                {
                    dnsCheckTimer.Start();
                    _rcmServiceHost.StartService(
                        _rcmSettings.GetUrl(),
                        _rcmSettings.GetCurrentUserPort(),
                          _rcmSettings.GetPortRangeBegin(),
                        _rcmSettings.GetPortRangeEnd(),
                        _rcmSettings.GetIpAddress(),
                        _rcmSettings.GetCertificateSerialNumber(),
                        _rcmSettings.GetCertificatePath()
                        );
                }
                break;
                case Enums.WtsMessage.WtsConsoleDisconnect:  
                case Enums.WtsMessage.WtsRemoteDisconnect:
                case Enums.WtsMessage.WtsSessionLogoff:
                case Enums.WtsMessage.WtsSessionLock:
                // Stopping happens without checking whether the service is running.
                dnsCheckTimer.Stop();
                _communications.CloseDevice();
                _rcmServiceHost.StopService();
                break;
            }
        }

        public void RestartService()
        {
            _rcmServiceHost.StopService();
            _rcmServiceHost.StartService(
                        _rcmSettings.GetUrl(),
                        _rcmSettings.GetCurrentUserPort(),
                        _rcmSettings.GetPortRangeBegin(),
                        _rcmSettings.GetPortRangeEnd(),
                        _rcmSettings.GetIpAddress(),
                        _rcmSettings.GetCertificateSerialNumber(),
                        _rcmSettings.GetCertificatePath());
        }

        public bool HandleDynamicPortAssignment()
        {
            var portMode = _rcmSettings.GetCurrentPortConfiguration();

            // Any mode other than Dynamic keeps the stored port and reports success without
            // checking it.
            if (portMode != RcmPortConfiguration.Dynamic)
            {
                return true;
            }

            var current = _rcmSettings.GetCurrentUserPort();
            var beginPort = _rcmSettings.GetPortRangeBegin();
            var endPort = _rcmSettings.GetPortRangeEnd();

            var currentPortInRange = beginPort <= current && current <= endPort;
            var portsInUse = _portUtilities.GetCurrentPortsInUse();

            // The current port is kept when it is free and lies inside the inclusive range.
            if (!portsInUse.Contains(current) & currentPortInRange)
            {
                return true;
            }

            var portAvailable = false;

            // Takes the lowest free port. Example: with range 8000-8002 and 8000 in use, 8001 is
            // stored. An in-use current port is skipped like any other.
            for (var port = beginPort; port <= endPort; port++)
            {
                if (!portsInUse.Contains(port))
                {
                    portAvailable = true;
                    _rcmSettings.UpdateCurrentUserPort(port);
                    break;
                }
            }

            if (!portAvailable)
            {
                // Stores -1 when every port in the range is taken, or when begin is greater than
                // end and the loop never runs.
                _rcmSettings.UpdateCurrentUserPort(-1);
            }

            return portAvailable;
        }
    }
}
