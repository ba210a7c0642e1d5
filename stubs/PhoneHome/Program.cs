// Stands in for the phone home service (https://updater.example/PhoneHomeService/ServicePhoneHome.svc)
// and its sites (the legacy report https://phonehome.example/upgrade/Upgrader.aspx, the download
// sites of update files and token sets), which can't be had here. On 127.0.0.1 it serves:
// - WCF IServicePhoneHome (basicHttpBinding) at /PhoneHomeService/ServicePhoneHome.svc: PhoneHome
//   stores the report-in and answers with the updates it was given for that instance;
//   GetInstanceTypes lists the instance types it was given;
// - a POST of the legacy <velralioInfo> report to any other path: stored as a report-in of
//   instance type <processor>; an update of status CriticalUpgrade for it is answered with
//   upgradeRequired C and its version, file name and message;
// - a GET of any other path: the file of that name from the folder it is given.
// It keeps what it is given and sent in a SQLite file through Common.PhoneHomeService's EF6 data layer.
//
// Usage: PhoneHomeStandIn.exe serve PORT FOLDER [--db FILE]
//        PhoneHomeStandIn.exe import FILE.json [--db FILE]   (instance types and updates, see ImportFile)
//        PhoneHomeStandIn.exe remove all | batch NAME | type NUMBER [--db FILE]
// The database defaults to PhoneHome.db in the current folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Newtonsoft.Json;

namespace Stubs.PhoneHome
{
    internal static class Program
    {
        private const string Usage = "Usage: PhoneHomeStandIn.exe serve PORT FOLDER | import FILE.json | remove all|batch NAME|type NUMBER  [--db FILE]";

        private static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            var db = arguments.IndexOf("--db");
            if (db >= 0 && db + 1 < arguments.Count)
            {
                Database.FileName = arguments[db + 1];
                arguments.RemoveRange(db, 2);
            }
            System.Data.Entity.DbConfiguration.SetConfiguration(new SqliteConfiguration());

            int port;
            if (arguments.Count == 3 && arguments[0] == "serve" && int.TryParse(arguments[1], out port))
            {
                Serve(port, arguments[2]);
                return 0;
            }
            if (arguments.Count == 2 && arguments[0] == "import")
            {
                return Result(Database.Import(JsonConvert.DeserializeObject<ImportFile>(File.ReadAllText(arguments[1]))));
            }
            if (arguments.Count >= 2 && arguments[0] == "remove")
            {
                using (var data = Database.Open())
                {
                    int type;
                    if (arguments.Count == 2 && arguments[1] == "all") return Result(data.RemoveAllUpdates());
                    if (arguments.Count == 3 && arguments[1] == "batch") return Result(data.RemoveForBatch(arguments[2]));
                    if (arguments.Count == 3 && arguments[1] == "type" && int.TryParse(arguments[2], out type)) return Result(data.RemoveForUpdateType(type));
                }
            }
            Console.Error.WriteLine(Usage);
            return 1;
        }

        private static int Result(bool done)
        {
            Console.WriteLine(done ? "done" : "failed");
            return done ? 0 : 1;
        }

        internal static void Log(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        private static void Serve(int port, string folder)
        {
            var root = "http://127.0.0.1:" + port + "/";
            var host = new ServiceHost(new PhoneHomeService(), new Uri(root + "PhoneHomeService/ServicePhoneHome.svc"));
            // Exact: the service listens on 127.0.0.1 only, beside the listener below on the same port.
            host.AddServiceEndpoint(typeof(IServicePhoneHome), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            host.Open();

            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            Log("Phone home service stand-in listening on " + root + " (WCF at " + root + "PhoneHomeService/ServicePhoneHome.svc), files from " + Path.GetFullPath(folder));

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, folder));
            }
        }

        /// <summary>A POST is a legacy report; a GET asks for a file from the folder.</summary>
        private static void Answer(HttpListenerContext context, string folder)
        {
            try
            {
                byte[] reply;
                if (context.Request.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    reply = Encoding.UTF8.GetBytes(LegacyReport(body, context.Request.RemoteEndPoint?.Address.ToString()));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                }
                else
                {
                    var file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath)));
                    Log("GET " + context.Request.Url.AbsolutePath + ": " + (File.Exists(file) ? "sent" : "not found"));
                    if (!File.Exists(file))
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        return;
                    }
                    reply = File.ReadAllBytes(file);
                    context.Response.ContentType = "application/octet-stream";
                }
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        /// <summary>
        /// Stores a &lt;velralioInfo&gt; report (processor, id1-id3, xcVersion, osVersion, guid) as a
        /// report-in and answers with the critical upgrade offered to it, if any.
        /// </summary>
        private static string LegacyReport(string body, string clientIp)
        {
            var info = XDocument.Parse(body).Root;
            var instance = new ModelInstance
            {
                InstanceType = (int)info.Element("processor"),
                Id1 = (string)info.Element("id1") ?? "",
                Id2 = (string)info.Element("id2") ?? "",
                Id3 = (string)info.Element("id3") ?? "",
                InstanceInformation = new ModelInstanceInformation { InstanceVersion = (string)info.Element("xcVersion") ?? "", InstanceId = (string)info.Element("guid") ?? "" },
                OsInformation = new ModelOsInformation { Version = (string)info.Element("osVersion") }
            };
            var request = new ModelRequest { ClientIp = clientIp ?? "" };
            request.Instances.Add(instance);

            var reply = new XElement("velralioInfo", new XAttribute("version", "1"));
            lock (Database.Lock)
            {
                using (var db = Database.Open())
                {
                    db.HandleReportIn(request);
                    var offer = db.CheckForUpdatesAndMessages(request).Responses.First();
                    if (offer.ResponseStatus == PhoneHomeResponseStatus.CriticalUpgrade)
                    {
                        reply.Add(new XElement("upgradeRequired", "C"), new XElement("upgradeVersion", offer.UpdateVersion),
                            new XElement("upgradeFilename", offer.FileUrl), new XElement("upgradeMessage", offer.Message));
                    }
                    Log("Legacy report: instance type " + instance.InstanceType + ", " + instance.Id1 + ", version " + instance.InstanceInformation.InstanceVersion + ": " + offer.ResponseStatus + " " + offer.FileUrl);
                }
            }
            return reply.ToString();
        }
    }
}
