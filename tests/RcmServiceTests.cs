/*
 * Exercises RcmService and RcmCoreProcessor over a TransactionSessionManager on port 21113, with
 * HeldProcessor in place of the pin pad processor: its Process records the parameters, signals
 * Started and blocks until Release is set or ten seconds pass. Most tests start a transaction on a
 * second thread and wait for Started, so a session is known to be running, then issue Update,
 * Status or a second Initialize against it before releasing. The second class hosts the service
 * over HTTP on a free port, once through CustomRcmServiceHost with the virtual device and once
 * through WebServiceHost so ProcessMonitor can reach Status and Update.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml.Linq;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Security.Data;
using Common.Utilities.TransactionSessions;
using Common.Utilities.Utilities;
using Norneza.Services;
using NORNEZA.Services.Helper;
using NORNEZA.Services.Implementations;
using NORNEZA.Services.Interfaces;
using Newtonsoft.Json.Linq;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.XpressLink2.Interfaces;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// RcmService (NORNEZA.Services) through its own core and session manager; only the pin pad
    /// side (XpressLink2Processor) is a test double, which holds the transaction until released.
    /// </summary>
    public class RcmServiceTests
    {
        [Fact]
        public void LoggerMasksXmlAndSwitchValuesAndEveryNumberedAuthKey()
        {
            // AcctNum, both AuthKey fields and the EXPMONTH switch are replaced with one X per
            // character, keeping their lengths, while Amount, NumberOfTerminals and the AMOUNT
            // switch pass through unchanged.
            var masked = new RcmLogger().MaskParamData(
                "<REQUEST><AcctNum>4111111111111111</AcctNum><Amount>1.00</Amount><NumberOfTerminals>2</NumberOfTerminals><AuthKey1>abc</AuthKey1><AuthKey2>defg</AuthKey2></REQUEST> /EXPMONTH:12 /AMOUNT:1.00");

            Assert.Equal("<REQUEST><AcctNum>XXXXXXXXXXXXXXXX</AcctNum><Amount>1.00</Amount><NumberOfTerminals>2</NumberOfTerminals><AuthKey1>XXX</AuthKey1><AuthKey2>XXXX</AuthKey2></REQUEST> /EXPMONTH:XX /AMOUNT:1.00", masked);

            // A field given twice is masked both times.
            Assert.Equal("<AcctNum>XXXX</AcctNum><AcctNum>XXXX</AcctNum> /EXPMONTH:XX /EXPMONTH:XX",
                new RcmLogger().MaskParamData("<AcctNum>4111</AcctNum><AcctNum>5555</AcctNum> /EXPMONTH:12 /EXPMONTH:01"));
        }

        [Fact]
        public void UpdateParsesACancelAndAppliesItToTheRunningSession()
        {
            var processor = new HeldProcessor();
            var service = new RcmService("", null, new NoServices(), new JsonUtilities(),
                new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities()));
            TransactionResponse initialized = null;
            // Initialize blocks inside HeldProcessor.Process, so it runs on its own thread;
            // waiting on Started makes sure session otk-1 exists before the updates.
            var transaction = new Thread(() => initialized = service.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:1.00 /OTK:otk-1"));
            transaction.Start();
            Assert.True(processor.Started.WaitOne(10000));

            // Both updates target the running session; "Maybe" is not a cancelation state, so the
            // second one cannot be applied.
            var canceled = service.Update("/UpdateRequestType:SessionCancelationUpdate /SessionId:otk-1 /CancelationState:Requested");
            var malformed = service.Update("/UpdateRequestType:SessionCancelationUpdate /SessionId:otk-1 /CancelationState:Maybe");

            Assert.True(canceled.IsSuccessful);
            Assert.Contains("\"SessionCancelationState\": \"Requested\"", canceled.RcmResponse);
            // Status reads the state from the session itself, so the accepted cancel shows up
            // there.
            Assert.Equal("Requested", service.Status("otk-1").SessionCancelationState.ToString());
            Assert.False(malformed.IsSuccessful);
            Assert.Equal("Error Applying Request", malformed.RcmResponse);

            // Releasing lets Process return its approved reply; the Requested cancel does not make
            // this Initialize fail.
            processor.Release.Set();
            Assert.True(transaction.Join(10000));
            Assert.True(initialized.IsSuccessful);
            // The core adds the cancel-support switch and the session manager's port to the
            // parameters it passes to the processor.
            Assert.Contains("/SUPPORTRCMCANCEL /RCMPORT:21113", processor.Parameters);
        }

        [Fact]
        public void StatusFollowsASessionWhileItRunsAndAfter()
        {
            var processor = new HeldProcessor();
            var service = new RcmService("", null, new NoServices(), new JsonUtilities(),
                new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities()));
            // A prompt transaction carries no amount; the OTK switch gives the session its id,
            // otk-2.
            var transaction = new Thread(() => service.Initialize("/TRANSACTIONTYPE:PPDPROMPTCARDSWIPE /OTK:otk-2"));
            transaction.Start();
            Assert.True(processor.Started.WaitOne(10000));

            // The status object is the session's own, so its values are read as they stand.
            var running = service.Status("otk-2");
            // Copying state and id here keeps the values from while Process was still blocked.
            var runningState = running.SessionState;
            var runningId = running.SessionId;
            processor.Release.Set();
            Assert.True(transaction.Join(10000));
            // Once Initialize returns, the session reports Removed but keeps its id, so a finished
            // session can still be queried.
            var after = service.Status("otk-2");

            Assert.Equal(TransactionSessionStates.Processing, runningState);
            Assert.Equal(TransactionSessionStates.Removed, after.SessionState);
            Assert.Equal(runningId, after.SessionId);
            // An id that was never used still yields a status object, with the state NotFound.
            Assert.Equal(TransactionSessionStates.NotFound, service.Status("otk-unknown").SessionState);
        }

        [Fact]
        public void CoreRejectsASecondTransactionWhileOneRuns()
        {
            var processor = new HeldProcessor();
            var core = new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities());
            // The first transaction holds the processor; while it is blocked, the core refuses any
            // new Initialize.
            var first = new Thread(() => core.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:1.00 /OTK:otk-3"));
            first.Start();
            Assert.True(processor.Started.WaitOne(10000));

            // The default return type is JSON; the same refusal is then requested again as XML.
            var json = core.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:2.00 /OTK:otk-4");
            var xml = core.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:2.00 /OTK:otk-4", RcmReturnType.Xml);
            processor.Release.Set();
            Assert.True(first.Join(10000));

            Assert.False(json.IsSuccessful);
            // The refusal carries RESULT 4 and a fixed message, here as JSON and below as a RESULT
            // element in XML.
            Assert.Equal("{\"Response\":{\"RESULT\":\"4\",\"RESULTMSG\":\"Another transaction is already in process\"}}", json.RcmResponse);
            Assert.False(xml.IsSuccessful);
            Assert.Equal("4", (string)xml.XmlRcmResponse.Element("RESULT"));
            // Parameters still holds the first request's amount, so neither refused request
            // reached Process.
            Assert.Contains("/AMOUNT:1.00", processor.Parameters);
        }

        [Fact]
        public void AnXmlRequestWhoseReplyCannotBeReadGetsTheErrorReply()
        {
            // An empty reply with Release already set makes Process return at once with text that
            // is not XML.
            var processor = new HeldProcessor { Reply = "" };
            processor.Release.Set();
            var core = new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities());

            // Process returns an empty string, so there is no XML reply to read and the core
            // answers with its error reply, RESULT 4.
            var reply = core.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:1.00 \"/CUSTOMERNAME:Smith & Sons\"", RcmReturnType.Xml);

            Assert.False(reply.IsSuccessful);
            Assert.Equal("4", (string)reply.XmlRcmResponse.Element("RESULT"));
        }

        /// <summary>
        /// Both events are manual-reset, so once set they stay set for any later Process call.
        /// </summary>
        internal class HeldProcessor : IXpressLink2Processor
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public string Parameters;
            public string Reply = "<XLinkEMVResult><RESULT>0</RESULT><RESULTMSG>APPROVED</RESULTMSG></XLinkEMVResult>";

            public string Process(string parameters)
            {
                Parameters = parameters;
                Started.Set();
                // The ten-second bound keeps a test from hanging if Release is never set; the wait
                // result is ignored, so Reply is returned either way.
                Release.WaitOne(10000);
                return Reply;
            }
        }

        /// <summary>
        /// Reports every service as not installed and not running, and every start or stop as
        /// failed.
        /// </summary>
        internal class NoServices : IServiceUtilities
        {
            public void InstallMsmqService() { }
            public bool IsServiceInstalled(string serviceName) { return false; }
            public bool IsServiceRunning(string serviceName) { return false; }
            public void AttemptToStartApplication(string application) { }
            public bool AttemptToStartService(string serviceName) { return false; }
            public bool AttemptToStopService(string serviceName) { return false; }
        }
    }

    /// <summary>
    /// RcmService as RCM hosts it (CustomRcmServiceHost with its instance provider), here on plain
    /// HTTP: a request runs through XLEmv on the VirtualDevice and the reply comes back as JSON, or
    /// for a request sent as application/xml with the XML reply (Mono's WCF, which cannot switch the
    /// body's format, carries it in XmlRcmResponse).
    /// </summary>
    public class RcmServiceHostingTests : PinPadTestEnvironment
    {
        [Fact]
        public void InitializeRepliesInJsonAndToAnXmlRequestInXml()
        {
            // The virtual device answers SupportsFeature with Init and Close supported, and
            // answers Init with Success, for every call in the sequence.
            File.WriteAllText(Path.Combine(Dir, "XpressLink2", "PinPadDevice", "VirtualDevice", "DeviceResponses.xml"),
                "<DeviceResponses><Response MethodName=\"SupportsFeature\" Sequence=\"All\"><ResponseCode>Success</ResponseCode><MethodSpecificData><FeatureList>"
                + "<Feature FeatureName=\"Init\" Support=\"True\" /><Feature FeatureName=\"Close\" Support=\"True\" /></FeatureList></MethodSpecificData></Response>"
                + "<Response MethodName=\"Init\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response></DeviceResponses>");
            // Makes PinPadDevice2 use this VirtualDevice for the transactions that follow.
            PinPadDevice2.InjectForUnitTesting(new VirtualDevice());
            var port = FreePort();
            var address = "http://127.0.0.1:" + port + "/RcmService.svc";
            var host = new CustomRcmServiceHost("", port, typeof(RcmService), new Uri(address));
            host.AddServiceEndpoint(typeof(IRcmService), new WebHttpBinding(), "").Behaviors.Add(new WebHttpBehavior());
            // Mono serves the help page through a channel that leaves a transaction on this thread.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().HttpHelpPageEnabled = false;
            host.Open();
            try
            {
                // The same GET is sent twice, without and then with an XML content type; Get
                // parses both bodies as JSON because the wrapper around the reply is JSON either
                // way.
                var json = Get(address, null);
                var xml = Get(address, "application/xml");

                Assert.True((bool)json["IsSuccessful"]);
                Assert.Equal("VirtualDevice", (string)JObject.Parse((string)json["RcmResponse"])["XLinkEMVResult"]["CONFIGUREDDEVICE"]);
                // For the XML request RcmResponse is empty and the XML reply travels as a string
                // in XmlRcmResponse.
                Assert.Equal("", (string)xml["RcmResponse"]);
                Assert.Equal("VirtualDevice", (string)XElement.Parse((string)xml["XmlRcmResponse"]).Element("CONFIGUREDDEVICE"));
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                host.Close();
            }
        }

        [Fact]
        public void ACancelRequestedOfTheServiceReachesThePinPadThroughTheProcessMonitor()
        {
            var processor = new RcmServiceTests.HeldProcessor();
            var service = new RcmService("", null, new RcmServiceTests.NoServices(), new JsonUtilities(),
                new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities()));
            var port = FreePort();
            var address = "http://127.0.0.1:" + port + "/RcmService.svc";
            // WebServiceHost wraps this one service instance, so HTTP calls reach the same session
            // manager the test drives directly.
            var host = new WebServiceHost(service, new Uri(address));
            host.Description.Behaviors.Find<ServiceDebugBehavior>().HttpHelpPageEnabled = false;
            host.Open();
            var transaction = new Thread(() => service.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:1.00 /OTK:otk-5"));
            try
            {
                transaction.Start();
                Assert.True(processor.Started.WaitOne(10000));
                // The cancel is requested directly on the service before the monitor starts, so
                // the monitor finds it already pending.
                Assert.True(service.Update("/UpdateRequestType:SessionCancelationUpdate /SessionId:otk-5 /CancelationState:Requested").IsSuccessful);

                // The monitor's own host name resolves to this machine through the hosts file; here
                // it is pointed at the test's port.
                var monitor = new ProcessMonitor(new PinPadDevice2(), new ProcessUtilities(), port, "otk-5") { RunningThroughUnitTests = true };
                // The addresses are set after construction so that the monitor calls this test's
                // host.
                monitor.StatusAddress = address + "/Status";
                monitor.UpdateAddress = address + "/Update";
                monitor.StartMonitor();

                // No prompt runs on the pin pad to acknowledge the cancel, so the session reports it failed.
                Assert.True(DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled);
                var status = service.Status("otk-5");
                // Process is still held at this point, so the session has not moved past
                // Canceling.
                Assert.Equal(TransactionSessionStates.Canceling, status.SessionState);
                Assert.Equal(TransactionSessionCancelationStates.Failed, status.SessionCancelationState);
            }
            finally
            {
                // The interaction model outlives this test, so its Cancelled flag is cleared;
                // releasing and joining then end the held transaction before the host closes.
                DeviceAccessor.DeviceInteractions.InteractionModel.ResetRuntimeProperties();
                processor.Release.Set();
                transaction.Join(10000);
                host.Close();
            }
        }

        /// <summary>
        /// Sends a GET for Initialize with the configured-device transaction escaped into the query
        /// string; a null contentType leaves the Content-Type header unset.
        /// </summary>
        private static JObject Get(string address, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(address + "/Initialize?xl2Parameters=" + Uri.EscapeDataString("/TRANSACTIONTYPE:PPDGETCONFIGUREDDEVICE"));
            request.ContentType = contentType;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }
    }
}
