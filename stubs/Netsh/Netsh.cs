// Stand-in for Windows' netsh http (HTTP.sys URL reservations and SSL certificate bindings) and
// for the machine key store that keeps an installed certificate's private key for HTTP.sys.
// Mono's HttpListener has neither: it takes the certificate of port P from
// ~/.config/.mono/httplistener/P.cer with its key in P.pvk, and needs no URL reservation.
// KeepCertificate keeps an installed certificate with its key, named by thumbprint; Run answers
// "http add sslcert ipport=A:P certhash=H ..." by putting that certificate in place for port P,
// "http delete sslcert ipport=A:P" by removing it, and URL reservations ("http add/delete urlacl")
// with success. Exit codes as netsh: 0 for success, 1 otherwise.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Stubs.Netsh
{
    public static class HttpSys
    {
        private static string ListenerFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener"); }
        }

        private static string KeptFolder
        {
            get { return Path.Combine(ListenerFolder, "certificates"); }
        }

        /// <summary>
        /// Keeps a certificate that holds its private key, as the machine key store would. Without a
        /// private key nothing is kept.
        /// </summary>
        public static void KeepCertificate(X509Certificate2 certificate)
        {
            var key = certificate.HasPrivateKey ? certificate.PrivateKey as RSACryptoServiceProvider : null;
            if (key == null)
            {
                return;
            }

            Directory.CreateDirectory(KeptFolder);
            File.WriteAllBytes(Path.Combine(KeptFolder, certificate.Thumbprint + ".cer"), certificate.RawData);
            File.WriteAllBytes(Path.Combine(KeptFolder, certificate.Thumbprint + ".pvk"), ToPvk(key.ExportCspBlob(true)));
        }

        public static int Run(string arguments, out string output)
        {
            var words = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var command = string.Join(" ", words.TakeWhile(w => !w.Contains("=")));
            Func<string, string> value = name => words.Where(w => w.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase)).Select(w => w.Substring(name.Length + 1)).FirstOrDefault();

            switch (command.ToLowerInvariant())
            {
                case "http add urlacl":
                case "http delete urlacl":
                    output = "URL reservation successfully " + (command.Contains("add") ? "added" : "deleted");
                    return 0;
                case "http add sslcert":
                    return AddBinding(Port(value("ipport")), value("certhash"), out output);
                case "http delete sslcert":
                    var port = Port(value("ipport"));
                    foreach (var file in new[] { port + ".cer", port + ".pvk" }.Select(f => Path.Combine(ListenerFolder, f)).Where(File.Exists))
                    {
                        File.Delete(file);
                    }
                    output = "SSL Certificate successfully deleted";
                    return 0;
                default:
                    output = "The following command was not found: " + arguments;
                    return 1;
            }
        }

        private static int AddBinding(string port, string certificateHash, out string output)
        {
            var kept = Path.Combine(KeptFolder, (certificateHash ?? string.Empty).ToUpperInvariant());
            if (port == null || !File.Exists(kept + ".cer") || !File.Exists(kept + ".pvk"))
            {
                output = "SSL Certificate add failed, Error: 1312 A specified logon session does not exist. It may already have been terminated.";
                return 1;
            }

            File.Copy(kept + ".cer", Path.Combine(ListenerFolder, port + ".cer"), true);
            File.Copy(kept + ".pvk", Path.Combine(ListenerFolder, port + ".pvk"), true);
            output = "SSL Certificate successfully added";
            return 0;
        }

        /// <summary>
        /// "127.0.0.1:21113" gives "21113"; a missing or malformed ipport gives null.
        /// </summary>
        private static string Port(string ipPort)
        {
            int port;
            var colon = ipPort == null ? -1 : ipPort.LastIndexOf(':');
            return colon >= 0 && int.TryParse(ipPort.Substring(colon + 1), out port) ? port.ToString() : null;
        }

        /// <summary>
        /// The unencrypted PVK file form: its 24-byte header, then the private key blob.
        /// </summary>
        private static byte[] ToPvk(byte[] privateKeyBlob)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0xB0B5F11Eu); // magic
                writer.Write(0u);          // reserved
                writer.Write(1u);          // key exchange key
                writer.Write(0u);          // not encrypted
                writer.Write(0u);          // no salt
                writer.Write((uint)privateKeyBlob.Length);
                writer.Write(privateKeyBlob);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
