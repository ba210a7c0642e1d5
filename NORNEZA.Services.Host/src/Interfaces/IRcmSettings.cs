/*
 * Contract for RCM URL, address, certificate and port settings: getters, plus update methods that
 * persist new port values and the port configuration mode.
 */
using System;

namespace NORNEZA.Services.Host.Interfaces
{
    internal interface IRcmSettings
    {
        String GetUrl();
        String GetIpAddress();
        String GetCertificateIssuer();
        String GetCertificateSerialNumber();
        int GetPortRangeBegin();
        int GetPortRangeEnd();
        int GetCurrentUserPort();
        string GetCertificatePath();
        void UpdatePortRange(int begining, int end);
        void UpdateCurrentUserPort(int port);
        RcmPortConfiguration GetCurrentPortConfiguration();
        void SetCurrentPortConfiguration(RcmPortConfiguration value);
    }
}
