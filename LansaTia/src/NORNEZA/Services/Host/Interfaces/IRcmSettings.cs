/*
 * Internal settings contract that exposes a URL, an IP address, certificate identity and timing, a
 * mutex timeout in milliseconds, and a user port range with a static or dynamic port mode. Its
 * update and set methods let callers store a new serial number, port range, port or mode.
 */
using System;

namespace NORNEZA.Services.Host.Interfaces
{
    internal interface IRcmSettings
    {
        string GetUrl();
        string GetIpAddress();

        string GetCertificateIssuer();
        string GetCertificateSerialNumber();
        void UpdateCertificateSerialNumber(string certificateSerialNumber);
        TimeSpan GetCertificateExpirySpan();
        TimeSpan GetCertificateExpiryLeadTime();
        TimeSpan GetCertificateCheckInterval();

        long GetRcmMutexTimeOutMillisecs();

        int GetPortRangeBegin();
        int GetPortRangeEnd();
        int GetCurrentUserPort();
        string GetCertificatePath();

        void UpdatePortRange(int begining, int end);
        void UpdateCurrentUserPort(int port);

        RcmPortConfiguration GetCurrentPortConfiguration();
        void SetCurrentPortConfiguration(RcmPortConfiguration value);
    }

    /// <summary>
    /// The explicit values 0 and 1 fix the numeric form of each mode.
    /// </summary>
    public enum RcmPortConfiguration
    {
        Static = 0,
        Dynamic = 1
    }
}
