// Stands in for the XWeb payment gateway (https://.../x-chargeweb.dll), which can't be had here.
// Common.Utilities' EgwProcessor reaches it through the settings it already reads: in
// debug-secure mode (HKLM Software\XLCloud\DebugMode = DebugSecure), Software\XLCloud\TestMode =
// Custom and Software\XLCloud\CustomURL = http://127.0.0.1:PORT/ (user settings). EgwProcessor
// appends "/x-chargeweb.dll", and for batch requests ":29716/x-chargeweb.dll" (the gateway's batch
// port); with the trailing slash that port lands in the path, so one listener answers both.
//
// Usage: GatewayStandIn.exe [port] [--user USERID:PASSWORD:XWEBID[:EMAIL]]... [--cakeys FILE] [--verbose]
// The port defaults to 18443; each --user names an XWeb user the account functions know; --cakeys
// names the EMV CA key file it hands out (see Gateway.cs). It prints
// one line per request (type and response code); --verbose prints each request and reply whole.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.Gateway
{
    internal static class Program
    {
        private const int DefaultPort = 18443;

        private static int Main(string[] args)
        {
            var port = DefaultPort;
            var gateway = new Gateway();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--user" && i + 1 < args.Length)
                {
                    gateway.Accounts.AddUser(args[++i]);
                }
                else if (args[i] == "--cakeys" && i + 1 < args.Length)
                {
                    gateway.CaKeyFile = Path.GetFullPath(args[++i]);
                }
                else if (args[i] == "--verbose")
                {
                    gateway.Verbose = true;
                }
                else if (!int.TryParse(args[i], out port))
                {
                    Console.Error.WriteLine("Usage: GatewayStandIn.exe [port] [--user USERID:PASSWORD:XWEBID[:EMAIL]]... [--cakeys FILE] [--verbose]");
                    return 1;
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("XWeb gateway stand-in listening on http://127.0.0.1:" + port + "/");
            Console.Out.Flush();

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(gateway, context));
            }
            return 0;
        }

        /// <summary>Answers a POST with the gateway's reply to its body; anything else is refused.</summary>
        private static void Answer(Gateway gateway, HttpListenerContext context)
        {
            try
            {
                string reply;
                if (context.Request.HttpMethod != "POST")
                {
                    context.Response.StatusCode = 405;
                    reply = "POST an XWeb GatewayRequest.";
                }
                else
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    reply = gateway.Process(body);
                    context.Response.ContentType = "application/xml; charset=utf-8";
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
