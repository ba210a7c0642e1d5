/*
 * Queries Windows services by name, starts and stops them with short status polling, launches
 * programs through the shell, and installs the MSMQ feature with DISM when the MSMQ service is
 * missing. Every check enumerates the services afresh with ServiceController.GetServices, so each
 * poll sees the current status rather than a stored one.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Common.Utilities.Utilities;

namespace CalraNix.Common.Utilities
{
	public static class ServiceUtilities
	{
		public static void InstallMsmqService()
		{
			if (IsServiceInstalled("MSMQ"))
				return;

			// Runs DISM in an elevated command window; the runas verb needs UseShellExecute, and a
			// refused elevation prompt makes Start throw, which this method does not catch.
			var oProcess = new Process
			{
				StartInfo = new ProcessStartInfo("cmd")
				{
					Arguments =
						"/K c:\\windows\\sysnative\\dism.exe /Online /NoRestart /English /Enable-Feature /FeatureName:MSMQ-Container /FeatureName:MSMQ-Server",
					UseShellExecute = true,
					CreateNoWindow = false,
					Verb = "runas"
				}
			};
			oProcess.Start();

			// Polls once a second for up to 60 seconds until the service is installed and running,
			// then waits 5 more seconds before going on.
			var nCounter = 0;
			do
			{
				if (IsServiceInstalled("MSMQ") && IsServiceRunning("MSMQ"))
				{
					Thread.Sleep(5000);
					break;
				}

				Thread.Sleep(1000);
				nCounter++;

			} while (nCounter < 60);

			try
			{
				// cmd /K keeps the window open after DISM ends, so it is killed here; errors from
				// a process that has already exited or cannot be killed are ignored.
				if (!oProcess.HasExited)
					oProcess.Kill();
			}
			catch (Win32Exception)
			{
			}
			catch (System.InvalidOperationException)
			{
			}
		}

		public static bool IsServiceInstalled(string serviceName)
		{
			var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
			return (service != null);
		}

		public static bool IsServiceRunning(string serviceName)
		{
			if (!IsServiceInstalled(serviceName))
				return false;

			// Looked up again after IsServiceInstalled; the service can disappear in between,
			// hence the null check.
			var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
			return service != null && service.Status == ServiceControllerStatus.Running;
		}

		public static void AttemptToStartApplication(string application)
		{
			if (string.IsNullOrEmpty(application))
				return;

			// UseShellExecute lets the shell open the path, so a document opens in its associated
			// program; a missing file raises Win32Exception, which is ignored.
			var oProcess = new Process
			{
				StartInfo =
				{
					FileName = application,
					CreateNoWindow = true,
					UseShellExecute = true
				}
			};

			try
			{
				oProcess.Start();
			}
			catch (Win32Exception)
			{
			}
		}

		/// <summary>
		/// Returns true at once if the service is already running. Otherwise it starts it and
		/// checks five times, 250 ms apart, about 1.25 seconds in all; a service still starting
		/// after that gives false even though it may reach Running later. Errors from Start itself
		/// are not caught.
		/// </summary>
		public static bool AttemptToStartService(string serviceName)
		{
			if (!IsServiceInstalled(serviceName))
				return false;

			if (!IsServiceRunning(serviceName))
			{
				var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
				if (service == null)
					return false;

				service.Start();

				var nCounter = 0;
				do
				{
					// A fresh lookup on each pass, because a ServiceController's Status does not
					// refresh on its own.
					var status =	ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
					if (status != null && status.Status == ServiceControllerStatus.Running)
						return true;

					Thread.Sleep(250);
					nCounter++;
				} while (nCounter < 5);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors AttemptToStartService: true if the service is already stopped, otherwise Stop
		/// and the same five polls at 250 ms waiting for Stopped.
		/// </summary>
		public static bool AttemptToStopService(string serviceName)
		{
			if (!IsServiceInstalled(serviceName))
				return false;

			if (IsServiceRunning(serviceName))
			{
				var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
				if (service == null)
					return false;

				service.Stop();

				var nCounter = 0;
				do
				{
					var status = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
					if (status != null && status.Status == ServiceControllerStatus.Stopped)
						return true;

					Thread.Sleep(250);
					nCounter++;
				} while (nCounter < 5);

				return false;
			}

			return true;
		}
	}
}
