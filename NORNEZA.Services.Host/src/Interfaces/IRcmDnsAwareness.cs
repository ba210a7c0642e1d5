/*
 * Checks that the configured host resolves to its IP.
 */
namespace NORNEZA.Services.Host.Interfaces
{
    internal interface IRcmDnsAwareness
    {
        bool HandleDNSCheck();
    }
}
