using System;
using System.Threading;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Norneza.Services;
using NORNEZA.Services.Helper;
using NORNEZA.Services.Implementations;
using NORNEZA.Services.Interfaces;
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
            var masked = new RcmLogger().MaskParamData(
                "<REQUEST><AcctNum>4111111111111111</AcctNum><Amount>1.00</Amount><NumberOfTerminals>2</NumberOfTerminals><AuthKey1>abc</AuthKey1><AuthKey2>defg</AuthKey2></REQUEST> /EXPMONTH:12 /AMOUNT:1.00");

            Assert.Equal("<REQUEST><AcctNum>XXXXXXXXXXXXXXXX</AcctNum><Amount>1.00</Amount><NumberOfTerminals>2</NumberOfTerminals><AuthKey1>XXX</AuthKey1><AuthKey2>XXXX</AuthKey2></REQUEST> /EXPMONTH:XX /AMOUNT:1.00", masked);
        }

        [Fact]
        public void UpdateParsesACancelAndAppliesItToTheRunningSession()
        {
            var processor = new HeldProcessor();
            var service = new RcmService("", null, new NoServices(), new JsonUtilities(),
                new RcmCoreProcessor(new TransactionSessionManager(processor, 21113), new JsonUtilities()));
            TransactionResponse initialized = null;
            var transaction = new Thread(() => initialized = service.Initialize("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:1.00 /OTK:otk-1"));
            transaction.Start();
            Assert.True(processor.Started.WaitOne(10000));

            var canceled = service.Update("/UpdateRequestType:SessionCancelationUpdate /SessionId:otk-1 /CancelationState:Requested");
            var malformed = service.Update("/UpdateRequestType:SessionCancelationUpdate /SessionId:otk-1 /CancelationState:Maybe");

            Assert.True(canceled.IsSuccessful);
            Assert.Contains("\"SessionCancelationState\": \"Requested\"", canceled.RcmResponse);
            Assert.Equal("Requested", service.Status("otk-1").SessionCancelationState.ToString());
            Assert.False(malformed.IsSuccessful);
            Assert.Equal("Error Applying Request", malformed.RcmResponse);

            processor.Release.Set();
            Assert.True(transaction.Join(10000));
            Assert.True(initialized.IsSuccessful);
            Assert.Contains("/SUPPORTRCMCANCEL /RCMPORT:21113", processor.Parameters);
        }

        private class HeldProcessor : IXpressLink2Processor
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public string Parameters;

            public string Process(string parameters)
            {
                Parameters = parameters;
                Started.Set();
                Release.WaitOne(10000);
                return "<XLinkEMVResult><RESULT>0</RESULT><RESULTMSG>APPROVED</RESULTMSG></XLinkEMVResult>";
            }
        }

        private class NoServices : IServiceUtilities
        {
            public void InstallMsmqService() { }
            public bool IsServiceInstalled(string serviceName) { return false; }
            public bool IsServiceRunning(string serviceName) { return false; }
            public void AttemptToStartApplication(string application) { }
            public bool AttemptToStartService(string serviceName) { return false; }
            public bool AttemptToStopService(string serviceName) { return false; }
        }
    }
}
