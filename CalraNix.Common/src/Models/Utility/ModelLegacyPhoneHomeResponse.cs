/*
 * Maps an XML reply onto an object through XmlSerializer: the root element is matched by name and
 * each child element fills the property with the matching ElementName.
 */
using System.Xml.Serialization;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.Utility
{
    /// <summary>
    /// Deserialization fails if the root element name differs, since XmlSerializer compares names
    /// case-sensitively.
    /// </summary>
    [XmlRoot(ElementName ="velralioInfoResponse")]
    public class ModelLegacyPhoneHomeResponse
    {
        private PhoneHomeResponseStatus _upgradeRequired;
        private string _upgradeVersion;
        private string _upgradeFilename;
        private string _upgradeMessage;

        /// <summary>
        /// The element text must convert to PhoneHomeResponseStatus, or deserialization throws.
        /// </summary>
        [XmlElement(ElementName ="upgradeRequired")]
        public PhoneHomeResponseStatus UpgradeRequired
        {
            get { return _upgradeRequired; }
            set { _upgradeRequired = value; }
        }
        
        /// <summary>
        /// A missing element leaves this and the other strings null.
        /// </summary>
        [XmlElement(ElementName ="upgradeVersion")]
        public string UpgradeVersion
        {
            get { return _upgradeVersion; }
            set { _upgradeVersion = value; }
        }

        [XmlElement(ElementName ="upgradeFilename")]
        public string UpgradeFilename
        {
            get { return _upgradeFilename; }
            set { _upgradeFilename = value; }
        }

        [XmlElement(ElementName ="upgradeMessage")]
        public string UpgradeMessage
        {
            get { return _upgradeMessage; }
            set { _upgradeMessage = value; }
        }

    }
}
