/*
 * Starts and stops the HTTPS service host, reports whether it runs, and checks administrator
 * rights.
 */
using System;

namespace NORNEZA.Services.Interfaces
{
	internal interface IRcmServiceHost
	{
		bool ServiceIsRunning { get; set; }

        bool StartService(string url, int portNumber, int portRangeStart, int portRangeEnd, string ipAddress, string certificateSerialNumber, string pathToCertificate);

		bool IsAdministrator();
		void StopService();
        Uri[] GetBaseAddress(string url, int portNumber);
	}
}
