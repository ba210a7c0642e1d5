/*
 * Loads an XML configuration file, rebuilds the one node that holds the CA keys from a nested
 * dictionary, and writes the document back out. LoadCurrentConfigFile must run first because it
 * creates _doc, which ReplaceKeys and SaveConfigToFile both use; called earlier, they throw.
 * ReplaceKeys picks a tag set for contact or contactless, clears the matching node and appends one
 * child node per inner dictionary entry. Every text value passes through FormatStringForXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common.Data.Utilities.CaKeyFileHelper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    internal class RbaConfigFile
    {
        #region Fields

        /// <summary>
        /// Null until LoadCurrentConfigFile runs; the other methods edit and save this same
        /// instance in place.
        /// </summary>
        private XmlDocument _doc;

        #endregion

        #region Enums

        internal enum RbaConfigFileType
        {
            EmvContact,
            EmvContactless,
        }

        #endregion

        #region Functions

        public bool LoadCurrentConfigFile(string fileName)
        {
            // _doc is replaced before Load runs, so a failed load leaves an empty document rather
            // than the previous one.
            _doc = new XmlDocument();
            _doc.Load(fileName);

            // The result is always true; a load failure comes out as an exception from Load.
            return true;
        }

        public bool SaveConfigToFile(string fileName)
        {
            _doc.Save(fileName);

            return true;
        }

        /// <summary>
        /// Splits an even-length string into space-separated pairs after a leading space, for
        /// example "A1B2C3" becomes " A1 B2 C3 ", and an empty string becomes " ".
        /// </summary>
        private string FormatStringForXml(string input)
        {
            // An odd-length string can't be split into pairs, so it is returned unchanged with no
            // leading space.
            if (input.Length%2 != 0)
            {
                return input;
            }

            var retVal = " ";
            var lineCount = 12;
            for (var i = 0; i < input.Length; i += 2)
            {
                retVal += input[i];
                retVal += input[i+1];
                retVal += ' ';
                // lineCount starts at 12, so the first newline follows the 21st pair, and each
                // later newline follows 31 more pairs.
                if (lineCount == 32)
                {
                    lineCount = 1;
                    retVal += Environment.NewLine;
                }
                lineCount++;
            }

            return retVal;
        }

        public bool ReplaceKeys(
            Dictionary<string, Dictionary<string, CaKeyFile.CaKey>> newKeys,
            RbaConfigFileType type)
        {
            string objectNodeString,
                   modFirstHalfTag,
                   exponentTag,
                   modSecondHalfTag;

            switch (type)
            {
                case RbaConfigFileType.EmvContact:
                    objectNodeString = "0x1100";
                    modFirstHalfTag = "0x9F8123";
                    exponentTag = "0x9F8122";
                    modSecondHalfTag = "0x9F8121";
                    break;
                case RbaConfigFileType.EmvContactless:
                    objectNodeString = "0xBF918801";
                    modFirstHalfTag = "0x9F918704";
                    exponentTag = "0x9F918703";
                    modSecondHalfTag = "0x9F918702";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            // The XPath matches a node anywhere in the document whose tag attribute equals the
            // chosen string.
            var objectNodeList = _doc.SelectNodes(string.Format("//node()[@tag='{0}']", objectNodeString));
            // Unless exactly one node matches, the method returns false before changing the
            // document.
            if (objectNodeList == null || objectNodeList.Count != 1) return false;

            var objectNode = objectNodeList[0];
            if (objectNode.Attributes == null) return false;

            // RemoveAll strips attributes as well as children, so the first attribute is kept and
            // added back; any other attributes are lost.
            var tagAttr = objectNode.Attributes[0];
            objectNode.RemoveAll();

            if (objectNode.Attributes == null) return false;
            objectNode.Attributes.Append(tagAttr);

            var comment = _doc.CreateComment("C_TAG_CAKEYS");
            objectNode.AppendChild(comment);

            // Contact entries get wrapper tags 0x1111, 0x1112 and so on, counted across all outer
            // entries, in uppercase hex.
            var runningKeyId = 0x1111;
            
            foreach (var kvp in newKeys)
            {
                var rid = kvp.Key;

                foreach (var kvpInner in kvp.Value)
                {
                    var index = kvpInner.Key;
                    string withData;

                    if (type == RbaConfigFileType.EmvContact)
                    {
                        withData = "0x"+runningKeyId.ToString("X");
                    }
                    else
                    {
                        // Every contactless entry shares the same wrapper tag.
                        withData = "0x1000";
                    }

                    var mainNode = _doc.CreateElement("node");

                    mainNode.SetAttribute("tag", withData);

                    var ridNode = _doc.CreateElement("node");
                    ridNode.SetAttribute("tag", "0x9F06");
                    ridNode.InnerText = FormatStringForXml(rid);

                    mainNode.AppendChild(ridNode);

                    var indexNode = _doc.CreateElement("node");
                    indexNode.SetAttribute("tag", "0x9F22");
                    indexNode.InnerText = FormatStringForXml(index);

                    mainNode.AppendChild(indexNode);

                    var modFirstHalfNode = _doc.CreateElement("node");
                    modFirstHalfNode.SetAttribute("tag", modFirstHalfTag);
                    modFirstHalfNode.InnerText = FormatStringForXml(kvpInner.Value.Modulus);

                    mainNode.AppendChild(modFirstHalfNode);

                    var exponentNode = _doc.CreateElement("node");
                    exponentNode.SetAttribute("tag", exponentTag);
                    exponentNode.InnerText = FormatStringForXml(kvpInner.Value.Exponent);

                    mainNode.AppendChild(exponentNode);

                    var modSecondHalfNode = _doc.CreateElement("node");
                    modSecondHalfNode.SetAttribute("tag", modSecondHalfTag);
                    modSecondHalfNode.InnerText = FormatStringForXml(kvpInner.Value.Hash);

                    mainNode.AppendChild(modSecondHalfNode);

                    objectNode.AppendChild(mainNode);

                    runningKeyId += 1;
                }
            }

            // An empty newKeys still returns true and leaves the node holding only the comment.
            return true;
        }
        
        #endregion
    }
}
