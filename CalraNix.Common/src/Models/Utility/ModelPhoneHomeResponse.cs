/*
 * Maps an XML document with a velralioInfoResponse root and four upgrade child elements onto
 * properties, through XmlSerializer attributes that name each element.
 */
using System.Xml.Serialization;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Models.Utility
{
	[XmlRoot(ElementName = "velralioInfoResponse")]
	public class ModelPhoneHomeResponse
	{
		[XmlElement(ElementName = "upgradeRequired")]
		public PhoneHomeResponseStatus UpgradeRequired { get; set; }

		[XmlElement(ElementName = "upgradeVersion")]
		public string UpgradeVersion { get; set; }

		[XmlElement(ElementName = "upgradeFilename")]
		public string UpgradeFilename { get; set; }

		[XmlElement(ElementName = "upgradeMessage")]
		public string UpgradeMessage { get; set; }
	}
}
