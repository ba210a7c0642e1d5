/*
 * Contract for checking whether a certificate is due, generating one, and reserving a namespace
 * with a given certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace LansaTia.Interfaces
{
    public interface IRcmCertificateManager
    {
        bool IsTimeToGenerateCertificate();
        void ReserveNameSpace(X509Certificate2 certificate);
        void GenerateCertificate();
    }
}
