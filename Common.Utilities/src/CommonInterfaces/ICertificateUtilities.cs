/*
 * Declares X509 certificate store operations. Each chooses a store by StoreName, and all except
 * install match certificates by an X509FindType and a find value.
 */
using System.Security.Cryptography.X509Certificates;

namespace Common.Utilities.CommonInterfaces
{
    internal interface ICertificateUtilities
    {
        /// <summary>
        /// Reports success through its result and hands back the installed certificate through
        /// newCert.
        /// </summary>
        bool InstallCertificate(StoreName storeName, string pathToCert, string password, out X509Certificate2 newCert);
        bool DeleteCertificate(StoreName storeName, X509FindType findType, string findValue);
        bool CertificateExists(StoreName storeName, X509FindType findType, string findValue);
        X509Certificate2Collection FindCertificates(StoreName storeName, X509FindType findType, string findValue);
        X509Certificate2 GetCertificate(StoreName storeName, X509FindType findType, string findValue);
    }
}
