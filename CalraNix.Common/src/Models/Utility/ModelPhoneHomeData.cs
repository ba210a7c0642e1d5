using System;
using System.Xml.Serialization;

namespace CalraNix.Common.Models.Utility
{
    /// <summary>
    /// What one installed product reports when it phones home. As XML it is the legacy
    /// &lt;velralioInfo&gt; report (processor, id1..id4, xcVersion, osVersion, guid), the form the
    /// legacy phone home posts and the updater service reads from its queue.
    /// </summary>
    [XmlRoot(ElementName = "velralioInfo")]
    public class ModelPhoneHomeData
    {
        [XmlElement(ElementName = "processor")]
        public string WhatsPhoningHome { get; set; }

        [XmlElement(ElementName = "id1")]
        public string Id1 { get; set; }

        [XmlElement(ElementName = "id2")]
        public string Id2 { get; set; }

        [XmlElement(ElementName = "id3")]
        public string Id3 { get; set; }

        [XmlElement(ElementName = "id4")]
        public string Id4 { get; set; }

        [XmlElement(ElementName = "xcVersion")]
        public string ProductVersion { get; set; }

        [XmlElement(ElementName = "osVersion")]
        public string OsVersion { get; set; }

        [XmlElement(ElementName = "guid")]
        public string Guid { get; set; }

        public int SecureTranCount { get; set; }

        public DateTime? LastSecureTranDts { get; set; }

        public int OiTranCount { get; set; }

        public DateTime? LastOiTranDts { get; set; }

        public string InstallType { get; set; }

        public string XWebConvConstraints { get; set; }

        public string DotNetFrameworks { get; set; }

        public bool ManualPhoneHome { get; set; }
    }
}
