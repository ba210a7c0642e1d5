/*
 * Contract for the SSL hosting setup steps; each step reports success as a bool.
 */
namespace NORNEZA.Services.Host.Interfaces
{
    public interface IRcmWebServiceSetup
    {
        bool HandleRcmServiceSetup();
        bool HandleCertificateGeneration();
        bool HandleHostsUpdate();
        bool HandleNameSpaceReservation();
    }
}
