using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// URL reservations and SSL bindings go through netsh http, the same way SslUtilities binds a
    /// certificate, so they need an elevated process. A failed add throws with netsh's output.
    /// Host mappings are read from and written to the system's hosts file (/etc/hosts where
    /// there is no Windows system folder).
    /// </summary>
    internal class HttpUtilities : IHttpUtilities
    {
        /// <summary>
        /// The same application id SslUtilities uses for its netsh binding, so both ways of binding
        /// register the certificate for one application.
        /// </summary>
        private const string ApplicationId = "{688CE906-A600-4424-BFEA-0FDE4512FD85}";

        private readonly IDns _dns = new DnsImp();

        private static string HostsFilePath
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Unix
                    ? "/etc/hosts"
                    : Path.Combine(Environment.SystemDirectory, @"drivers\etc\hosts");
            }
        }

        /// <summary>
        /// Replaces any reservation of the URL with one that lets the user listen on it. A leading
        /// backslash, as in "\Everyone", means a name without a domain.
        /// </summary>
        public void SetRightsToUrl(string url, string user)
        {
            ReserveUrl(url, user);
        }

        public bool VerifyHostsMapping(string ip, string domain)
        {
            return File.ReadAllLines(HostsFilePath).Any(line => HostsLineMaps(line, domain, ip));
        }

        /// <summary>
        /// Returns true when the mapping is already there or was written, and false when the hosts
        /// file could not be read or written. Lines giving the name another address are removed,
        /// because the resolver uses the first line that names the host.
        /// </summary>
        public bool UpdateHosts(string ipAddress, string nameSpace)
        {
            try
            {
                if (VerifyHostsMapping(ipAddress, nameSpace))
                {
                    return true;
                }

                var lines = File.ReadAllLines(HostsFilePath)
                                .Where(line => !HostsLineMaps(line, nameSpace, null))
                                .ToList();
                lines.Add(ipAddress + "\t" + nameSpace);
                File.WriteAllLines(HostsFilePath, lines);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deleting a reservation that does not exist is not an error: netsh gives the same exit
        /// code for that as for other failures, so a failed delete is not raised.
        /// </summary>
        public void ModifyNamespaceReservation(Uri url, string windowsAccountName, HttpServerApiConfigurationAction configurationAction)
        {
            if (configurationAction == HttpServerApiConfigurationAction.Delete)
            {
                string output;
                RunNetsh("http delete urlacl url=" + url.AbsoluteUri, out output);
                return;
            }

            ReserveUrl(url.AbsoluteUri, windowsAccountName);
        }

        /// <summary>
        /// An existing binding on the address and port is removed before the new one is added, so
        /// AddOrUpdate also replaces a binding to another certificate.
        /// </summary>
        public void ModifySslCertificateToAddressBinding(string address, int port, byte[] sslHash, StoreName targetSslCertStoreName, HttpServerApiConfigurationAction configurationAction)
        {
            string ipPort = address + ":" + port;
            string output;
            RunNetsh("http delete sslcert ipport=" + ipPort, out output);

            if (configurationAction == HttpServerApiConfigurationAction.Delete)
            {
                return;
            }

            var hash = new StringBuilder(sslHash.Length * 2);
            foreach (var b in sslHash)
            {
                hash.AppendFormat("{0:x2}", b);
            }

            RunNetshOrThrow(string.Format("http add sslcert ipport={0} certhash={1} appid={2} certstorename={3}",
                ipPort, hash, ApplicationId, targetSslCertStoreName));
        }

        /// <summary>
        /// True only when the host resolves to the expected address and to no other. Addresses
        /// other than the expected one come back in unExpectedIpAddresses; a failed lookup gives
        /// false with its message in errorDetails.
        /// </summary>
        public bool VerifyDnsHostIpMapping(string hostname, string expectedDnsHostEntryIp, out IEnumerable<string> unExpectedIpAddresses, out string errorDetails)
        {
            unExpectedIpAddresses = new List<string>();
            errorDetails = string.Empty;
            try
            {
                var expected = IPAddress.Parse(expectedDnsHostEntryIp);
                var addresses = _dns.GetHostAddresses(hostname);
                unExpectedIpAddresses = addresses.Where(a => !a.Equals(expected)).Select(a => a.ToString()).ToList();

                if (!addresses.Any(a => a.Equals(expected)))
                {
                    errorDetails = "The host " + hostname + " does not resolve to " + expectedDnsHostEntryIp;
                    return false;
                }
                return !unExpectedIpAddresses.Any();
            }
            catch (Exception ex)
            {
                errorDetails = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Drops any reservation of the URL, then reserves it for the account with the right to
        /// listen (GX in the SDDL).
        /// </summary>
        private static void ReserveUrl(string url, string account)
        {
            var name = account.StartsWith(@"\") ? new NTAccount(account.Substring(1)) : new NTAccount(account);
            var sid = (SecurityIdentifier)name.Translate(typeof(SecurityIdentifier));

            string output;
            RunNetsh("http delete urlacl url=" + url, out output);
            RunNetshOrThrow("http add urlacl url=" + url + " sddl=D:(A;;GX;;;" + sid.Value + ")");
        }

        /// <summary>
        /// Tells whether a hosts line names the domain, and with ip given, whether it maps it to
        /// that address. Anything after # is a comment; the address comes first, then the names.
        /// </summary>
        private static bool HostsLineMaps(string line, string domain, string ip)
        {
            var hash = line.IndexOf('#');
            var entry = hash >= 0 ? line.Substring(0, hash) : line;
            var fields = entry.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 2)
            {
                return false;
            }

            var namesDomain = fields.Skip(1).Any(f => string.Equals(f, domain, StringComparison.OrdinalIgnoreCase));
            return namesDomain && (ip == null || fields[0] == ip);
        }

        private static void RunNetshOrThrow(string arguments)
        {
            string output;
            if (RunNetsh(arguments, out output) != 0)
            {
                throw new Exception("netsh " + arguments + " failed: " + output.Trim());
            }
        }

        /// <summary>
        /// Runs netsh hidden and waits for it; returns its exit code, and what it printed in
        /// output.
        /// </summary>
        private static int RunNetsh(string arguments, out string output)
        {
            if (string.IsNullOrEmpty(Environment.SystemDirectory)) return Stubs.Netsh.HttpSys.Run(arguments, out output);
            var startInfo = new ProcessStartInfo
            {
                WorkingDirectory = Path.GetPathRoot(Environment.SystemDirectory),
                FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using (var process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
