using System;
using Common.Utilities.CommonImplementations;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// How a product reports itself to the updater service (CalraNix) running on this machine: its
    /// phone home data goes as encrypted XML in a PhoneHomeRequest on the service's incoming queue,
    /// and the service phones home for it.
    /// </summary>
    internal class PhoneHomeHandler
    {
        private readonly IMessagingUtilities _messagingUtilities;

        public PhoneHomeHandler()
            : this(new MessagingUtilities(Constants.MessageQueueIncoming, MessageFormater.Default, new MessageQueueImp(), false))
        {
        }

        internal PhoneHomeHandler(IMessagingUtilities messagingUtilities)
        {
            _messagingUtilities = messagingUtilities;
        }

        /// <summary>
        /// Builds the phone home data of one product; the OS version is this machine's.
        /// </summary>
        internal static ModelPhoneHomeData GeneratePhoneHomeData(string whatsPhoningHome, string id1, string id2, string id3, string id4,
            string productVersion, int secureTranCount, DateTime? lastSecureTranDts, int oiTranCount, DateTime? lastOiTranDts,
            string xWebConvConstraints, string guid, string dotNetFrameworks, bool manualPhoneHome)
        {
            return new ModelPhoneHomeData
            {
                WhatsPhoningHome = whatsPhoningHome,
                Id1 = id1,
                Id2 = id2,
                Id3 = id3,
                Id4 = id4,
                ProductVersion = productVersion,
                OsVersion = Environment.OSVersion.ToString(),
                SecureTranCount = secureTranCount,
                LastSecureTranDts = lastSecureTranDts,
                OiTranCount = oiTranCount,
                LastOiTranDts = lastOiTranDts,
                XWebConvConstraints = xWebConvConstraints,
                Guid = guid,
                DotNetFrameworks = dotNetFrameworks,
                ManualPhoneHome = manualPhoneHome
            };
        }

        /// <summary>
        /// Asks the updater service to phone home for the product with the given ids and version.
        /// </summary>
        public void SendPhoneHomeRequest(string whatsPhoningHome, string id1, string id2, string id3, string id4, string productVersion)
        {
            var phoneHomeData = GeneratePhoneHomeData(whatsPhoningHome, id1, id2, id3, id4, productVersion, 0, null, 0, null, null, null, null, false);
            string payload;
            using (var encryptionUtilities = new EncryptionUtilities())
            {
                payload = encryptionUtilities.EncryptStringAes256(new XmlUtilities().SeralizeModelToXml(phoneHomeData), Resources.UpdaterGuid, out _);
            }

            _messagingUtilities.SendMessage(new ModelMessageReportingIn
            {
                MessageId = System.Guid.NewGuid().ToString(),
                ReportingInType = ReportingInType.PhoneHomeRequest,
                MessageProduct = whatsPhoningHome,
                Payload = payload
            });
        }
    }
}
