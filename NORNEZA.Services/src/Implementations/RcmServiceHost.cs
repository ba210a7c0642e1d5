/*
 * Hosts the RCM WCF service over HTTPS at a base address ending in /RcmService.svc, with a
 * certificate looked up by serial number in the personal store. StartService returns true at once
 * when the host is already open, rebuilds it after it faulted or closed, and otherwise opens the
 * kept host; any failure returns false and appends the exception to Rcm_log.log. StopService
 * closes and drops the host so the next start builds a new one.
 */
using System;
using System.IO;
using NORNEZA.Services.Interfaces;
using System.Security.Cryptography.X509Certificates;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System.ServiceModel;
using Norneza.Services;
using System.Security.Principal;

namespace NORNEZA.Services.Implementations
{
	internal class RcmServiceHost : IRcmServiceHost
	{
		private readonly ICertificateUtilities _certificateUtilities;
		/// <summary>
		/// Null until the first start and again after a stop; kept between calls so StartService
		/// can reopen it.
		/// </summary>
		internal CustomRcmServiceHost RcmServiceServiceHost;

		public RcmServiceHost()
		{
			_certificateUtilities = new CertificateUtilities();
		}
        public RcmServiceHost(ICertificateUtilities certificateUtilities)
		{
			_certificateUtilities = certificateUtilities;
		}

		public bool ServiceIsRunning { get; set; }

        public bool StartService(string url, int portNumber, int portRangeStart, int portRangeEnd, string ipAddress, string certificateSerialNumber, string pathToCertificate)
		{
			try
			{
				if (ServiceIsRunning && RcmServiceServiceHost != null && RcmServiceServiceHost.State == CommunicationState.Opened)
				{
					return true;	// If already running just return silently
				}
				// The host and its certificate are created once. Later calls reopen the existing
				// host; one that faulted or closed can't be opened again and is built anew.
				if (RcmServiceServiceHost != null && (RcmServiceServiceHost.State == CommunicationState.Faulted || RcmServiceServiceHost.State == CommunicationState.Closed))
				{
					RcmServiceServiceHost.Abort();
					RcmServiceServiceHost = null;
				}
				if (RcmServiceServiceHost == null)
				{
					RcmServiceServiceHost = new CustomRcmServiceHost(certificateSerialNumber, portNumber, typeof(RcmService), GetBaseAddress(url, portNumber));
					RcmServiceServiceHost.Credentials.ServiceCertificate.Certificate = _certificateUtilities.GetCertificate(StoreName.My, X509FindType.FindBySerialNumber, certificateSerialNumber);
				}
				RcmServiceServiceHost.Open();
				ServiceIsRunning = true;
				return true;
			}
			catch (Exception ex)
			{
                
				// A relative path, so the log lands in the process's working directory; true
				// appends to it.
				using (var streamWriter = new StreamWriter("Rcm_log.log", true))
				{
					streamWriter.WriteLine(ex.Message + "\n" + ex.StackTrace);
				}
				ServiceIsRunning = false;
				return false;
			}
		}
		public bool IsAdministrator()
		{
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			// Under UAC a process that isn't elevated reports false even for an administrator
			// account.
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}

		public void StopService()
		{
			try
			{
				// If no host exists, the catch still leaves the host null and ServiceIsRunning
				// false.
				if (RcmServiceServiceHost.State != CommunicationState.Closed)
				{
					RcmServiceServiceHost.Close();
					RcmServiceServiceHost = null;
				}
				ServiceIsRunning = false;
			}
			catch (Exception ex)
			{
				RcmServiceServiceHost = null;
				ServiceIsRunning = false;
				Console.WriteLine(ex.Message + ex.StackTrace);
			}
		}

        public Uri[] GetBaseAddress(string url, int portNumber)
		{
            // The url is used as the host name, so it carries no scheme or port; exactly one HTTPS
            // base address is returned.
            var baseAddress = new Uri[] { new Uri("https://" + url + ":" + portNumber + "/RcmService.svc") };
			return baseAddress;
		}
	}
}
