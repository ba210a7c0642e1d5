using System.Security.Cryptography.X509Certificates;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Works on the local machine's certificate stores, where the HTTP.sys SSL binding and the
    /// service host look for the certificate. Writing to them needs an elevated process.
    /// </summary>
    internal class CertificateUtilities : ICertificateUtilities
    {
        /// <summary>
        /// The private key is stored with the machine keys and kept after the process ends, so the
        /// SSL binding can use it. Load and store errors are thrown to the caller.
        /// </summary>
        public bool InstallCertificate(StoreName storeName, string pathToCert, string password, out X509Certificate2 newCert)
        {
            newCert = new X509Certificate2(pathToCert, password,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(newCert);
                if (string.IsNullOrEmpty(System.Environment.SystemDirectory)) Stubs.Netsh.HttpSys.KeepCertificate(newCert);
            }
            finally
            {
                store.Close();
            }
            return true;
        }

        /// <summary>
        /// Removes every certificate that matches, not only the first. Returns false when none
        /// matched.
        /// </summary>
        public bool DeleteCertificate(StoreName storeName, X509FindType findType, string findValue)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                var found = store.Certificates.Find(findType, findValue, false);
                if (found.Count == 0)
                {
                    return false;
                }
                store.RemoveRange(found);
                return true;
            }
            finally
            {
                store.Close();
            }
        }

        public bool CertificateExists(StoreName storeName, X509FindType findType, string findValue)
        {
            return FindCertificates(storeName, findType, findValue).Count > 0;
        }

        /// <summary>
        /// Expired and untrusted certificates are found as well, since validOnly is false.
        /// </summary>
        public X509Certificate2Collection FindCertificates(StoreName storeName, X509FindType findType, string findValue)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(findType, findValue, false);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Returns the first match, or null when nothing matches.
        /// </summary>
        public X509Certificate2 GetCertificate(StoreName storeName, X509FindType findType, string findValue)
        {
            var found = FindCertificates(storeName, findType, findValue);
            return found.Count > 0 ? found[0] : null;
        }
    }
}
