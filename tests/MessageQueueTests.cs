using CalraNix.Common.Classes;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// CalraNix.Common's MessagingUtilities over Common.Utilities' MessageQueueImp, as the program joins them (on the MSMQ
    /// stand-in: the queue is a folder of message files).
    /// </summary>
    public class MessageQueueTests
    {
        [Fact]
        public void PhoneHomeRequestIsReceivedFromTheServiceQueueWithItsBody()
        {
            var service = PinPadTestEnvironment.ServiceQueue();
            service.GetMessages(int.MaxValue);

            new PhoneHomeHandler().SendPhoneHomeRequest("PinPadDevice", "T1", "", "", "", "1.2.3");

            // Asking for more than the queue holds stops at the receive timeout.
            var request = Assert.IsType<ModelMessageReportingIn>(Assert.Single(service.GetMessages(5)));
            Assert.Equal(ReportingInType.PhoneHomeRequest, request.ReportingInType);
            Assert.Equal("PinPadDevice", request.MessageProduct);
            string plaintext;
            using (var encryption = new EncryptionUtilities())
            {
                plaintext = encryption.DecryptStringAes256(request.Payload, Resources.UpdaterGuid, out _);
            }
            Assert.Equal("T1", new XmlUtilities().DeseralizeXmlToModel<ModelPhoneHomeData>(plaintext).Id1);
            Assert.Empty(service.GetMessages(5));
        }
    }
}
