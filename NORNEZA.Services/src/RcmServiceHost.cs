/*
 * Starts and stops one process-wide WCF host for RcmService on an HTTPS address built from a host
 * name and port. The host is secured by a certificate found by issuer name in the Root store. When
 * the process runs elevated and no matching certificate exists, StartService first runs the
 * helper's certificate binding, then its TLS registry change, before touching the host. The host
 * sits in a static field shared by StartService and StopService, and ServiceIsRunnning reflects
 * the outcome of the last StartService call. Start errors are appended to a log file rather than
 * thrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Security.Principal;
using System.IO;
using System.Windows.Forms;
using RcmInstallHelper;

namespace Norneza.Services
{
    public class RcmServiceHost
    {
        #region members
        internal static ServiceHost RcmServiceServiceHost;
        public static bool ServiceIsRunnning { get; set; }
        #endregion

        public static bool StartService(string url, int portNumber, string ipAddress, string certificateIssuer)
        {
            try
            {
                // Certificate and TLS setup run only with elevation; without it the host is opened
                // with whatever is already installed.
                if (Common.Utilities.Utilities.UserUtilities.IsProcessElevated)
                {
                    // A missing certificate triggers setup; if the binding helper reports failure,
                    // the start is abandoned before any host is created.
                    if (PortRangeSetupNeeded(certificateIssuer))
                    {
                        var temp = Helper.HandleCertificateBinding(false, false);

                        if (!temp)
                            return false;
                    }

                    // Runs on every elevated start, whether or not the certificate step ran.
                    Helper.HandleTlsRegistryChange(false);
                }

                // An already open host counts as success, so repeated start calls do not open it
                // twice.
                if (RcmServiceServiceHost != null && RcmServiceServiceHost.State == CommunicationState.Opened)
                {
                    ServiceIsRunnning = true;
                    return true;
                }

                // A faulted or closed host cannot be opened again, so it is discarded here and
                // rebuilt below.
                if (RcmServiceServiceHost != null && (RcmServiceServiceHost.State == CommunicationState.Faulted || RcmServiceServiceHost.State == CommunicationState.Closed))
                {
                    RcmServiceServiceHost.Abort();
                    RcmServiceServiceHost = null;
                }

                // The host is built once and reused while it can still be opened, so later calls
                // open it with the address and certificate of the call that built it.
                if (RcmServiceServiceHost == null)
                {
                    #region service

                    // Create a ServiceHost
                    RcmServiceServiceHost = new ServiceHost(typeof(RcmService), GetBaseAddress(url, portNumber));

                    #region certificate

                    // Certificate
                    RcmServiceServiceHost.Credentials.ServiceCertificate.Certificate = GetCertificate(certificateIssuer);

                    #endregion

                    #endregion
                }

                // Start the Service
                RcmServiceServiceHost.Open();

                ServiceIsRunnning = true;

                return true;
            }
            catch (Exception ex)
            {
                // The relative path puts the log in the current working directory, and each
                // failure is appended rather than overwriting earlier entries.
                using (StreamWriter file = new StreamWriter("Rcm_log.log", true))
                {
                    file.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }

                ServiceIsRunnning = false;
                return false;
            }
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void StopService()
        {
            try
            {
                // Any exception while closing clears the field and is written to the console, so
                // the next start builds a fresh host.
                if (RcmServiceServiceHost.State != CommunicationState.Closed)
                {
                    RcmServiceServiceHost.Close();
                    RcmServiceServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                RcmServiceServiceHost = null;
                Console.WriteLine(ex.Message + ex.StackTrace);
            }
        }

        public static Uri[] GetBaseAddress(string url, int portNumber)
        {
            return new Uri[] { new Uri("https://" + url + ":" + portNumber + "/RcmService.svc") };
        }

        public static X509Certificate2 GetCertificate(string certificateIssuer)
        {
            #region variables
            X509Certificate2 myCertificate = null;
            // No store location is given, so this opens the current user's Root store.
            X509Store store = new X509Store(StoreName.Root);
            #endregion

            store.Open(OpenFlags.ReadOnly);

            // The issuer lookup matches part of the issuer name and also returns invalid
            // certificates because validOnly is false; the first match is used when several are
            // found.
            X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindByIssuerName, certificateIssuer, false);
            if (certCollection.Count > 0)
            {
                myCertificate = certCollection[0];
            }
            else
            {
                store.Close();
                // This throw aborts StartService and is how PortRangeSetupNeeded detects a missing
                // certificate.
                throw new Exception("Error Locating Certificate - Failed to start Service");
            }

            store.Close();

            return myCertificate;
        }

        /// <summary>
        /// Any exception from the lookup, including a store error, counts as setup being needed.
        /// </summary>
        public static bool PortRangeSetupNeeded(string certificateIssuer)
        {
            try 
            { 
                GetCertificate(certificateIssuer); 
            } 
            catch (Exception) 
            { 
                return true; 
            }

            return false;
        }
    }
}
