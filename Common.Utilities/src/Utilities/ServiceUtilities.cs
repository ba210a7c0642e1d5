/*
 * Checks, starts and stops Windows services through an injected service controller, and installs
 * MSMQ by running DISM in an elevated command prompt. Every lookup calls GetServices on that
 * controller and matches the service name exactly. InstallMsmqService picks the DISM arguments
 * from the WMI operating system caption and resolves the system folder. That step may turn off
 * WOW64 file system redirection, which its finally block restores. It then polls the service list
 * until MSMQ is installed and running. Start and stop calls poll the same list until the wanted
 * status appears or their short retry limit runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Helper;
using Common.Utilities.Logging;
using IEnvironment = Common.Utilities.CommonInterfaces.IEnvironment;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Utility class that provides methods for querying, starting, and stopping Windows services.
    /// </summary>
    internal class ServiceUtilities : IServiceUtilities
    {
        private readonly IServiceController _serviceController;
        private readonly IProcessHelper _processHelper;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Turns WOW64 file system redirection off and back on for the 64-bit process branch of
        /// InstallMsmqService.
        /// </summary>
        private readonly IInterops _interops;

        /// <summary>
        /// Goes through the three-argument constructor, which adds a new InteropImp, so all four
        /// dependencies are set.
        /// </summary>
        public ServiceUtilities()
            : this(new ServiceControllerImp(), new ProcessUtilities(), new EnvironmentImp())
        {
        }

        public ServiceUtilities(IServiceController serviceController, IProcessHelper processHelper)
            : this(serviceController, processHelper, new EnvironmentImp(), new InteropImp())
        {
        }

        public ServiceUtilities(IServiceController serviceController, IProcessHelper processHelper,
            IEnvironment environment)
            : this(serviceController, processHelper, environment, new InteropImp())
        {
        }

        public ServiceUtilities(IServiceController serviceController, IProcessHelper processHelper,
                                IEnvironment environment, IInterops interops)
        {
            _serviceController = serviceController;
            _processHelper = processHelper;
            _environment = environment;
            _interops = interops;
        }

        public void InstallMsmqService()
        {
            // Nothing to do when a service named exactly MSMQ already exists, whatever its status.
            if(IsServiceInstalled("MSMQ"))
                return;

            // Carries the redirection handle and the disabled flag from GetSysPath to the finally
            // block below, which restores redirection only when it was turned off.
            var helper = new InteropImpContainer();
            try
            {
                string baseString = GetBaseString(helper);
                LogBaseString(baseString);
                // UseShellExecute with the runas verb asks Windows to start the prompt elevated.
                var startInfo = new ProcessStartInfo("cmd")
                                    {
                                        Arguments = baseString,
                                        UseShellExecute = true,
                                        CreateNoWindow = false,
                                        Verb = "runas"
                                    };

                IProcess process = _processHelper.StartNewProcess(startInfo);
                // Polls up to 60 times one second apart, about a minute. Once MSMQ is installed
                // and running, it waits five more seconds and stops polling. If the minute passes
                // first, the method still ends normally with no error.
                int i = 0;
                do
                {
                    if(IsServiceInstalled("MSMQ") && IsServiceRunning("MSMQ"))
                    {
                        _processHelper.ThreadSleep(5000);
                        break;
                    }
                    _processHelper.ThreadSleep(1000);
                    ++i;
                } while(i < 60);
                // The prompt runs with /K and stays open, so it has to be killed here, unless the
                // user closed it already or it can't be killed.
                try
                {
                    process.Kill();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
            finally
            {
                if(helper.Wow64Disabled)
                    _interops.RevertWow64FsRedirection(helper.Ptr);
            }
        }

        private string GetBaseString(InteropImpContainer helper)
        {
            string baseString;
            string operatingSystemName = GetOperatingSystemName();
            // Server 2012 is tested first and adds /all so parent features are enabled too. An
            // unmatched caption, including the Unknown fallback, takes the last branch, which also
            // names MSMQ-Container. For example, Microsoft Windows Server 2008 R2 Standard selects
            // the middle command.
            if(operatingSystemName.Contains("Server 2012"))
            {
                baseString = "/K {0}\\dism.exe /Online /NoRestart /English /Enable-Feature /all /FeatureName:MSMQ-Server";
            }
            else if(operatingSystemName.Contains("Server 2008"))
            {
                baseString =
                    "/K {0}\\dism.exe /Online /NoRestart /English /Enable-Feature /FeatureName:MSMQ-Server";
            }
            else
            {
                baseString =
                    "/K {0}\\dism.exe /Online /NoRestart /English /Enable-Feature /FeatureName:MSMQ-Container /FeatureName:MSMQ-Server";
            }

            // Fills {0} with the system folder. For a 32-bit process on 64-bit Windows this gives
            // /K %windir%\sysnative\dism.exe /Online ..., where cmd expands %windir% and /K keeps
            // the prompt open.
            return string.Format(baseString, GetSysPath(helper));
        }

        private string GetSysPath(InteropImpContainer helper)
        {
            // A 32-bit process on 64-bit Windows is redirected from System32 to SysWOW64, so the
            // sysnative alias is used to reach the 64-bit dism.exe.
            if(_environment.Is64BitOperatingSystem() && !_environment.Is64BitProcess())
            {
                return "%windir%\\sysnative";
            }

            if(_environment.Is64BitOperatingSystem() && _environment.Is64BitProcess())
            {
                // Redirection is turned off and its handle is stored in helper.Ptr;
                // InstallMsmqService reverts it in its finally block when Wow64Disabled is true.
                helper.Wow64Disabled = _interops.DisableWow64FsRedirection(ref helper.Ptr);
                return _environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            return _environment.GetFolderPath(Environment.SpecialFolder.System);
        }

        public bool IsServiceInstalled(string serviceName)
        {
            // The == comparison is ordinal and case-sensitive, so msmq would not match MSMQ.
            return _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName) != null;
        }

        public bool IsServiceRunning(string serviceName)
        {
            // An uninstalled service counts as not running, and any status other than Running,
            // such as StartPending, returns false.
            if(!IsServiceInstalled(serviceName))
                return false;

            IServiceController service =
                _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if(service == null)
                return false;

            return service.Status == ServiceControllerStatus.Running;
        }

        public void AttemptToStartApplication(string application)
        {
            // Names containing a double quote are ignored silently, since they would end the
            // quoted START argument early. A null name passes and yields an empty quoted target.
            if(application != null && application.Contains("\""))
                return;

            // START with the title Launch lets cmd launch the target without waiting for it.
            string startCommand = string.Format("START \"Launch\" \"{0}\"", application);

            var startInfo = new ProcessStartInfo
                                {
                                    FileName = "cmd.exe",
                                    RedirectStandardInput = true,
                                    RedirectStandardOutput = true,
                                    CreateNoWindow = true,
                                    UseShellExecute = false
                                };
            IProcess process = _processHelper.StartNewProcess(startInfo);
            process.StandardInput.WriteLine(startCommand);
            process.StandardInput.Flush();
            // Closing standard input ends cmd's input, so it runs the one command and exits. This
            // method waits neither for cmd nor for the launched application.
            process.StandardInput.Close();
        }

        public bool AttemptToStartService(string serviceName)
        {
            if(!IsServiceInstalled(serviceName))
                return false;

            // A service that is already running returns true without calling Start.
            if(!IsServiceRunning(serviceName))
            {
                IServiceController service =
                    _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                if(service == null)
                    return false;

                try
                {
                    service.Start();

                    // Polls a fresh service list up to five times, 250 ms apart, about 1.25
                    // seconds in all. A service slower to reach Running yields false even though
                    // it may still start.
                    int iCount = 0;
                    do
                    {
                        IServiceController svc =
                            _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                        if(svc != null && svc.Status == ServiceControllerStatus.Running)
                            return true;
                        Thread.Sleep(250);
                        ++iCount;
                    } while(iCount < 5);
                }
                catch(Exception)
                {
                }
                // Also reached when Start or a lookup throws, since the catch above discards the
                // exception.
                return false;
            }
            return true;
        }

        public bool AttemptToStopService(string serviceName)
        {
            if(!IsServiceInstalled(serviceName))
                return false;

            // Any status other than Running, pending states included, skips Stop and returns true.
            if(IsServiceRunning(serviceName))
            {
                IServiceController service =
                    _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                if(service == null)
                    return false;

                // There is no catch on this path, so an exception from Stop reaches the caller.
                service.Stop();

                // Same five tries at 250 ms as the start path; false means Stopped was not seen in
                // that time.
                int count = 0;
                do
                {
                    IServiceController svc =
                        _serviceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                    if(svc != null && svc.Status == ServiceControllerStatus.Stopped)
                        return true;

                    Thread.Sleep(250);
                    ++count;
                } while(count < 5);

                return false;
            }
            return true;
        }

        private string GetOperatingSystemName()
        {
            // Queries WMI for the operating system Caption, such as Microsoft Windows Server 2012
            // R2 Standard; only the first result is used.
            IEnumerable<object> names = from x in new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
                                        select x.GetPropertyValue("Caption");

            object os = names.FirstOrDefault();
            // With no result the caption is Unknown, which GetBaseString matches to neither server
            // version.
            if(os == null)
                return "Unknown";

            return os.ToString();
        }

        private void LogBaseString(string baseString)
        {
            // Each call opens a new debug-level logger named InstallHelper with no wrapping,
            // writes one line and closes it.
            var logger = new GenericLogger { CurrentLevel = LoggingLevel.Debug };
            logger.Open("InstallHelper", LogWrapFrequency.Never);
            logger.LogDebug("baseString: " + baseString);
            logger.Close();
        }
    }
}
