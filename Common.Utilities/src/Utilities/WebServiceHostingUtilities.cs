using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Utilities
{
    internal class WebServiceHostingUtilities : IWebServiceHostingUtilities
    {
        private readonly ICertificateUtilities _certificateUtilities;
        private readonly ISslUtilities _sslUtilities;
        private readonly IHttpUtilities _httpUtilities;

        /// <summary>
        /// Builds its own default helpers; the other constructor lets callers supply substitutes.
        /// </summary>
        public WebServiceHostingUtilities()
        {
            _certificateUtilities = new CertificateUtilities();
            _sslUtilities = new SslUtilities();
            _httpUtilities = new HttpUtilities();
        }

        public WebServiceHostingUtilities(ICertificateUtilities certificateUtilities, ISslUtilities sslUtilities, IHttpUtilities httpUtilities)
        {
            _certificateUtilities = certificateUtilities;
            _sslUtilities = sslUtilities;
            _httpUtilities = httpUtilities;
        }

        /// <summary>
        /// Installs the certificate and binds it to the specified range of ports and namespace
        /// </summary>
        /// <param name="portRangeStart">The lower limit of the range to bind to</param>
        /// <param name="portRangeEnd">The upper limit of the range to bind to</param>
        /// <param name="nameSpace">The name of the domain namespace to bind to</param>
        /// <param name="ipAddress">The ip address to bind the domain to</param>
        /// <param name="storeName">The store to search for the expected certificate</param>
        /// <param name="findType">How to find the certificate in the store</param>
        /// <param name="findValue">The value to use while searching the store for the certificate</param>
        /// <param name="pathToCertificate">Where to find the certificate</param>
        /// <param name="passwordForCertificate">The password needed to install the certificate</param>
        /// <param name="updateHostFile">Whether to add the namespace and ip address to the hosts file</param>
        /// <returns>Whether the binding succeeded</returns>
        public bool ConfigureCertificatePortNamespaceBinding(int portRangeStart, int portRangeEnd, string nameSpace, string ipAddress, StoreName storeName, X509FindType findType, string findValue, string pathToCertificate, string passwordForCertificate, bool updateHostFile)
        {
            // Only an empty or whitespace path is rejected up front; nothing has been changed on
            // the machine when this returns false.
            if (string.IsNullOrWhiteSpace(pathToCertificate))
            {
                return false;
            }

            // Any existing certificate matching the search is removed first, so the install below
            // leaves a single fresh copy in the store.
            if (_certificateUtilities.CertificateExists(storeName, findType, findValue))
            {
                _certificateUtilities.DeleteCertificate(storeName, findType, findValue);
            }

            X509Certificate2 _;
            // The installed certificate is discarded; the binding step finds it again in the store
            // using the same findType and findValue, so those must match the installed file.
            _certificateUtilities.InstallCertificate(storeName, pathToCertificate, passwordForCertificate, out _);

            // On failure the certificate stays installed and the hosts file is not updated.
            if (!_sslUtilities.BindPortAndReserveNameSpace(portRangeStart, portRangeEnd, nameSpace, ipAddress, storeName, findType, findValue))
            {
                return false;
            }

            // Hosts-file update runs only after binding succeeds; when updateHostFile is false the
            // result is true without touching the hosts file.
            return !updateHostFile || _httpUtilities.UpdateHosts(ipAddress, nameSpace);
        }
    }
}
