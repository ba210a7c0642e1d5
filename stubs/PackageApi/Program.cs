// Stands in for the package API (the "deployed_apps" service behind api[.pit|.dev|.qa].updates.example),
// which can't be had here. BravaTo's PackageApi calls it by those fixed host names over HTTPS: they
// resolve to 127.0.0.1 through the hosts file, and the certificate it serves
// (PackageApiStandIn.pfx, a self-signed one for the five host names; PackageApiStandIn.crt is the
// same certificate alone) is trusted through Mono's certificate store (README, "The installer
// service").
//
// Usage: PackageApiStandIn.exe FOLDER --secret SECRET --signing-key KEY.pem
// Every request must carry "Authorization: Bearer TOKEN", a JWT signed (HMAC-SHA256) with SECRET
// whose issuer is the request's X-GP-Api-Key; otherwise 401. Then:
//   GET /deployed_apps/packages/ID/descriptor: FOLDER/ID/descriptor.json (a package's fields, as
//       BravaTo's InstallerPackage names them) answered as {"signature":S,"package":{...}}, S being
//       the RSA-SHA512 (PKCS#1) signature, with the PEM private key KEY.pem, of the descriptor's
//       "package" text as BravaTo checks it;
//   GET /deployed_apps/PATH: the file FOLDER/PATH (a package's cabinet, say);
// anything else, or a file it lacks, 404. It prints one line per request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using BravaTo.Models;
using JWT.Algorithms;
using JWT.Builder;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Stubs.PackageApi
{
    internal static class Program
    {
        private const string Usage = "Usage: PackageApiStandIn.exe FOLDER --secret SECRET --signing-key KEY.pem";
        private const string Root = "/deployed_apps/";

        private static string _folder;
        private static byte[] _secret;
        private static RSA _signingKey;
        private static X509Certificate2 _certificate;

        private static int Main(string[] args)
        {
            const int port = 443;
            string key = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--secret" && i + 1 < args.Length) _secret = Encoding.UTF8.GetBytes(args[++i]);
                else if (args[i] == "--signing-key" && i + 1 < args.Length) key = args[++i];
                else if (_folder == null && !args[i].StartsWith("--")) _folder = Path.GetFullPath(args[i]);
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 1;
                }
            }
            if (_folder == null || _secret == null || key == null)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            using (var reader = File.OpenText(key))
            {
                var pem = new PemReader(reader).ReadObject();
                var privateKey = pem as AsymmetricCipherKeyPair;
                _signingKey = DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)(privateKey != null ? privateKey.Private : pem));
            }
            _certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageApiStandIn.pfx"), "");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Package API stand-in listening on https://127.0.0.1:" + port + Root + " serving " + _folder);
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var tls = new SslStream(client.GetStream()))
            {
                try
                {
                    tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    var request = ReadHead(tls);
                    var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var parts = lines[0].Split(' ');
                    var headers = lines.Skip(1).Where(l => l.Contains(':'))
                        .ToLookup(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    int status;
                    var body = Answer(parts[0], parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "", headers, out status);
                    Console.WriteLine(lines[0] + " -> " + status);
                    var head = "HTTP/1.1 " + status + " " + ((HttpStatusCode)status) + "\r\nContent-Type: " +
                               (body.Length > 0 && body[0] == '{' ? "application/json" : "application/octet-stream") +
                               "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    var bytes = Encoding.ASCII.GetBytes(head);
                    tls.Write(bytes, 0, bytes.Length);
                    tls.Write(body, 0, body.Length);
                    tls.Flush();
                }
                catch (Exception e)
                {
                    Console.WriteLine("connection failed: " + e.Message);
                }
            }
        }

        /// <summary>The request line and headers, up to the blank line (GET requests carry no body).</summary>
        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0) break;
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static byte[] Answer(string method, string path, ILookup<string, string> headers, out int status)
        {
            status = 401;
            var authorization = headers["Authorization"].FirstOrDefault() ?? "";
            if (!authorization.StartsWith("Bearer ") || !TokenIsValid(authorization.Substring(7), headers["X-GP-Api-Key"].FirstOrDefault()))
            {
                return new byte[0];
            }

            status = 404;
            if (method != "GET" || !path.StartsWith(Root) || path.Contains(".."))
            {
                return new byte[0];
            }
            var relative = path.Substring(Root.Length);
            var segments = relative.Split('/');
            if (segments.Length == 3 && segments[0] == "packages" && segments[2] == "descriptor")
            {
                var descriptor = Path.Combine(_folder, segments[1], "descriptor.json");
                if (!File.Exists(descriptor))
                {
                    return new byte[0];
                }
                var details = new InstallerPackageDetails { package = JsonConvert.DeserializeObject<InstallerPackage>(File.ReadAllText(descriptor)) };
                details.signature = Convert.ToBase64String(_signingKey.SignData(Encoding.UTF8.GetBytes(details.ToString()), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
                status = 200;
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(details));
            }

            var file = Path.Combine(_folder, relative);
            if (!File.Exists(file))
            {
                return new byte[0];
            }
            status = 200;
            return File.ReadAllBytes(file);
        }

        /// <summary>A JWT signed with the secret, not expired, whose issuer is the API key sent with it.</summary>
        private static bool TokenIsValid(string token, string apiKey)
        {
            try
            {
                var claims = JwtBuilder.Create().WithAlgorithm(new HMACSHA256Algorithm()).WithSecret(_secret).MustVerifySignature().Decode<System.Collections.Generic.Dictionary<string, object>>(token);
                object issuer;
                return apiKey != null && claims.TryGetValue("iss", out issuer) && apiKey == issuer as string;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
