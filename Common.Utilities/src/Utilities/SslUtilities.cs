/*
 * Sets up HTTPS endpoints on a range of ports. It first grants Everyone URL rights for an IPv4
 * wildcard and an IPv6 loopback address on each port. Then, per port, it deletes the current
 * user's namespace reservation and binds a certificate to the IP and port through the HTTP Server
 * API wrapper. If that wrapper throws, netsh http add sslcert runs as a fallback. Failures are
 * shown in a message box and appended to BindPortAndReserveNameSpace.log, a path relative to the
 * working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Helper;

namespace Common.Utilities.Utilities
{
    internal class SslUtilities : ISslUtilities
    {
        private readonly IHttpUtilities _httpUtilities;
        private readonly IMessageBoxSerivce _messageBoxSerivce;
        private readonly ICertificateUtilities _certificateUtilities;
        private readonly ISessionUtilities _sessionUtilities;

        public SslUtilities()
        {
            _httpUtilities = new HttpUtilities();
            _messageBoxSerivce = new MessageBoxService();
            _certificateUtilities = new CertificateUtilities();
            _sessionUtilities = new SessionUtilities();
        }

        public SslUtilities(IHttpUtilities httpUtilities, IMessageBoxSerivce messageBoxSerivce,
            ICertificateUtilities certificateUtilities, ISessionUtilities sessionUtilities)
        {
            _certificateUtilities = certificateUtilities;
            _httpUtilities = httpUtilities;
            _messageBoxSerivce = messageBoxSerivce;
            _sessionUtilities = sessionUtilities;
        }

        public bool BindPortAndReserveNameSpace(int portRangeStart, int portRangeEnd, string nameSpace, string ipAddress,
            StoreName storeName, X509FindType findType, string findValue)
        {
            // A reversed range collapses to its start port, so start 8443 and end 8440 processes
            // only 8443.
            if(portRangeEnd < portRangeStart)
                portRangeEnd = portRangeStart;

            //IPv4
            for(int portNumber = portRangeStart; portNumber <= portRangeEnd; portNumber++)
            {
                // The + host matches any host name; rights are granted for both URLs of every port
                // before any binding happens.
                string url = "https://+:" + portNumber + "/RcmService.svc/";

                _httpUtilities.SetRightsToUrl(url, @"\Everyone");

                //IPv6
                url = "https://[::1]:" + portNumber + "/RcmService.svc/";
                _httpUtilities.SetRightsToUrl(url, @"\Everyone");
            }

            //IPv4
            for(int portNumber = portRangeStart; portNumber <= portRangeEnd; portNumber++)
            {
                // The loop stops at the first port that fails and returns false, and bindings made
                // for earlier ports stay in place. The IPv6 call below uses the [::1] namespace
                // with the same ipAddress.
                if(!BindPortAndReserveNameSpace(portNumber, "https://" + nameSpace + "/", ipAddress, storeName, findType,
                    findValue))
                {
                    return false;
                }

                //IPv6
                if(!BindPortAndReserveNameSpace(portNumber, "https://[::1]/", ipAddress, storeName, findType, findValue))
                {
                    return false;
                }
            }
            return true;
        }

        public bool BindPortAndReserveNameSpace(int portNumber, string nameSpace, string ipAddress,
            StoreName storeName, X509FindType findType, string findValue)
        {
            try
            {
                nameSpace = nameSpace.Trim();
                if(nameSpace.Substring(nameSpace.Length - 1, 1) == "/")
                    nameSpace = nameSpace.Substring(0, nameSpace.Length - 1);

                X509Certificate2Collection certificateColl = _certificateUtilities.FindCertificates(storeName,
                    findType,
                    findValue);

                // Only the first matching certificate is used; finding none is reported through
                // the outer catch.
                if(certificateColl.Count == 0)
                    throw new Exception("Error Locating Certificate - Certificate Serial Number not Found");

                WindowsIdentity windowsIdentity = _sessionUtilities.GetWindowsIdentity();
                if(windowsIdentity == null)
                    throw new Exception("Error Locating User Identity - WindowsIdentity.GetCurrent() not Found");

                try
                {
                    // The reservation for this URL is deleted under the current user's name, then
                    // the certificate hash is added or updated as the binding for ipAddress and
                    // port.
                    _httpUtilities.ModifyNamespaceReservation(
                        new Uri(@nameSpace + ":" + portNumber.ToString() + "/"), windowsIdentity.Name,
                        HttpServerApiConfigurationAction.Delete);
                    _httpUtilities.ModifySslCertificateToAddressBinding(ipAddress, portNumber,
                        certificateColl[0].GetCertHash(),
                        storeName, HttpServerApiConfigurationAction.AddOrUpdate);
                }
                catch(Exception ex)
                {
                    // The failure is logged before falling back to netsh. If netsh also throws,
                    // the first exception, not the netsh one, is shown and logged a second time,
                    // and false is returned.
                    using(var file = new StreamWriter("BindPortAndReserveNameSpace.log", true))
                    {
                        file.WriteLine(ex.Message + ex.StackTrace);
                    }

                    try
                    {
                        BindUsingNetsh(portNumber, nameSpace, ipAddress, storeName, findType, findValue);
                    }
                    catch
                    {
                        _messageBoxSerivce.Show(ex.Message);

                        using(var file = new StreamWriter("BindPortAndReserveNameSpace.log", true))
                        {
                            file.WriteLine(ex.Message + ex.StackTrace);
                        }

                        return false;
                    }
                }
                // Reached when the API calls succeed or the netsh fallback does.
                return true;
            }
            catch(Exception ex)
            {
                _messageBoxSerivce.Show(ex.Message);

                using(var file = new StreamWriter("BindPortAndReserveNameSpace.log", true))
                {
                    file.WriteLine(ex.Message + ex.StackTrace);
                }

                return false;
            }
        }

        private void BindUsingNetsh(int portNumber, string nameSpace, string ipAddress, StoreName storeName,
            X509FindType findType,
            string findValue)
        {
            // ipAddress goes unquoted into the netsh argument string, so whitespace or a quote is
            // rejected to keep it a single argument.
            if(ipAddress != null && ipAddress.Any(c => char.IsWhiteSpace(c) || c == '"'))
                throw new ArgumentException("Invalid IP address", "ipAddress");

            const string applicationId = "{688CE906-A600-4424-BFEA-0FDE4512FD85}";
            string ipPort = ipAddress + ":" + portNumber.ToString();

            // The certificate is looked up again through GetCertificate and its hash written as
            // lowercase hex; the fixed GUID is passed as appid.
            string args = string.Format("http add sslcert ipport={0} certhash={1} appid={2}",
                ipPort, ByteArrayToString(_certificateUtilities.GetCertificate(storeName, findType, findValue).GetCertHash()), applicationId);
            // When no system directory is reported, the command runs through
            // Stubs.Netsh.HttpSys.Run instead of netsh.exe, and a non-zero result throws with its
            // output.
            if (string.IsNullOrEmpty(Environment.SystemDirectory)) { string output; if (Stubs.Netsh.HttpSys.Run(args, out output) != 0) throw new Exception("netsh http add sslcert failed: " + output); return; }

            // netsh.exe is started hidden from the system directory, without the shell, with the
            // root of that drive as its working directory.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                WorkingDirectory = Path.GetPathRoot(Environment.SystemDirectory),
                FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };

            // When Process.Start returns null, there is no wait or exit code check and the method
            // returns normally.
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);
            // Waits for netsh to finish; a non-zero exit code is raised as an exception.
            if(process != null)
            {
                process.WaitForExit();
                if(process.ExitCode != 0)
                    throw new Exception("netsh http add sslcert failed with exit code " + process.ExitCode);
            }
        }

        private string ByteArrayToString(byte[] ba)
        {
            // Two lowercase, zero-padded hex digits per byte: the bytes 0x0A and 0xFF give 0aff.
            var hex = new StringBuilder(ba.Length*2);
            foreach(byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }
    }
}
