using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Common.Utilities.Logging;
using System.Linq;
using System.Xml.Linq;

namespace Common.Utilities.Utilities
{
    class XmlUtilities : IXmlUtilities
    {
        private static IXmlUtilities _utility = null;

        public static IXmlUtilities Utility
        {
            get
            {
                // Lazily creates the shared instance on first access; once InjectForUnitTesting
                // has set a substitute, that substitute is returned instead and no default is
                // created.
                return (_utility == null) ? _utility = new XmlUtilities() : _utility;
            }
        }

        #region Injection

        internal static void InjectForUnitTesting(IXmlUtilities utility)
        {
            _utility = utility;
        }

        #endregion

        /// <summary>
        /// Deserializes XML data into the cooresponding model and returns it
        /// </summary>
        /// <typeparam name="TObjectType"></typeparam>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public TObjectType DeseralizeXmlToModel<TObjectType>(string xmlData)
            where TObjectType : new()
        {
            // Any deserialization failure, including malformed XML or a root element that does not
            // match the type, is swallowed and yields a default-constructed model, so callers
            // cannot tell bad input from an empty model.
            XmlSerializer serializer = new XmlSerializer(typeof(TObjectType));
            StringReader reader = new StringReader(xmlData);
            try
            {
                return (TObjectType)serializer.Deserialize(reader); //Deserialize the XML to the cooresponding model	
            }
            catch (Exception)
            {
                return new TObjectType(); // wrong  data
            }
        }

        /// <summary>
        /// Returns null instead of throwing when serialization fails; a null argument throws before
        /// the try block, because GetType is called on it first.
        /// </summary>
        public string SeralizeModelToXml(object objectToSerialize)
        {
            XmlSerializer serializer = new XmlSerializer(objectToSerialize.GetType());
            try
            {

                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, objectToSerialize);
                    string outString = writer.ToString();
                    return outString;
                }
            }
            catch (Exception)
            {
                return null; // wrong  data
            }
        }

        /// <summary>
        /// Gets the XML node string from the specified XML.
        /// </summary>
        /// <param name="xmlData">The XML.</param>
        /// <param name="elementKey">The element key.</param>
        /// <returns></returns>
        public string GetXmlNodeString(string xmlData, string elementKey) 
        {
            // Null or whitespace input returns null, but input that lacks the key returns an empty
            // string, so callers can tell "no data" from "element absent".
            if (string.IsNullOrWhiteSpace(xmlData))
            {
                return null;
            }

            try
            {
                // Make sure it has required element
                if (!xmlData.Contains(elementKey))
                {
                    return string.Empty;
                }

                XmlDocument xmlDoc = new XmlDocument();
                // Clearing the resolver stops LoadXml from fetching external DTDs or entities
                // named in the input.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlData);
                // Only the first element with this tag name anywhere in the document is used; if
                // none matches, node is null and the catch returns null.
                XmlNode node = xmlDoc.GetElementsByTagName(elementKey)[0];

                return node.OuterXml;
            }
            catch
            {
                return null; // wrong data
            }
        }

        /// <summary>
        /// Gets the XML node from the given XML data.
        /// </summary>
        /// <param name="xmlData">The XML data.</param>
        /// <param name="elementKey">The element key.</param>
        /// <returns></returns>
        public string GetXmlNodeValue(string xmlData, string elementKey)
        {
            if (string.IsNullOrWhiteSpace(xmlData)) 
            {
                return null;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // Reparses the OuterXml of the first matching element, so the value returned is
                // the concatenated text of that element and all of its descendants.
                string s = GetXmlNodeString(xmlData, elementKey);

                if (!string.IsNullOrWhiteSpace(s))
                {
                    // Load the xml document
                    xmlDoc.LoadXml(s);

                    // Make sure it has required element
                    if (xmlDoc.DocumentElement != null)
                    {
                        return xmlDoc.DocumentElement.InnerText;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null; // wrong data
            }
        }

        /// <summary>
        /// Reads the XML element.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="elementKey">The element key.</param>
        /// <param name="optionDefault">The option default.</param>
        /// <returns></returns>
        public string ReadXmlElement(XmlNode node, string elementKey, string optionDefault = "")
        {
            XmlElement element = node[elementKey]; // get the element

            if (element != null) // if element is not null... 
            {
                return element.InnerText;
            }
            else 
            {
                // A null or empty default and a missing default both give string.Empty, so the
                // result is never null.
                if (!string.IsNullOrEmpty(optionDefault)) 
                {
                    return optionDefault;
                }

                return  string.Empty; // return an empty string if there was no default value set
            }
        }

        /// <summary>
        /// Generates the XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <param name="name">The name.</param>
        /// <param name="innerText">The inner text.</param>
        /// <returns></returns>
        public XmlElement GenerateElement(XmlDocument xmlDocument, string name, string innerText)
        {
            XmlElement element = xmlDocument.CreateElement(name);

            element.InnerText = innerText;

            return element;
        }

        /// <summary>
        /// Converts characters to XML escaped.
        /// </summary>
        /// <param name="originalString">The original string.</param>
        /// <returns></returns>
        public string ConvertCharactersToXmlEscaped(string originalString)
        {
            // Ampersand must be replaced first; otherwise the ampersands introduced by the later
            // entity replacements would be escaped a second time.
            return originalString.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public bool WriteToXml(object o, string filename)
        {
            try
            {
                XmlSerializer x = new XmlSerializer(o.GetType());
                // The XML is built in memory first, so a serialization failure leaves the target
                // file untouched.
                TextWriter w = new StringWriter();
                x.Serialize(w, o);
                // Overwrites any existing file.
                File.WriteAllText(filename, w.ToString());
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public object ReadFromXml(string filename, Type type)
        {
            try
            {
                // A missing file and unreadable or mismatched content both return null.
                if (!File.Exists(filename))
                {
                    return null;
                }

                XmlSerializer x = new XmlSerializer(type);
                TextReader tr = new StringReader(File.ReadAllText(filename));
                return x.Deserialize(tr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads from XML string.
        /// </summary>
        /// <param name="xmlData">The XML data.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public object ReadFromXmlString(string xmlData, Type type)
        {
            try
            {
                XmlSerializer x = new XmlSerializer(type);
                TextReader tr = new StringReader(xmlData);
                return x.Deserialize(tr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Strings the is XML.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="doc">The doc.</param>
        /// <returns></returns>
        internal bool StringIsXml(string parameters, ref XDocument doc)
        {

            // The leading '<' check rejects non-XML input cheaply, before paying for a parse
            // exception; doc is assigned only on success.
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return false;
            }
            if (!parameters.Trim().StartsWith("<"))
            {
                return false;
            }

            try
            {
                doc = XDocument.Parse(parameters);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prettys the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns></returns>
        public static string PrettyXml(string xml)
        {
            var stringBuilder = new System.Text.StringBuilder();

            // Malformed input throws here; unlike the other helpers, this method has no catch.
            var element = XElement.Parse(xml);

            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            // Each attribute is placed on its own line, and the declaration is kept.
            settings.NewLineOnAttributes = true;

            using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                element.Save(xmlWriter);
            }

            // The StringBuilder writer always declares utf-16; this swaps the label for utf-8 in
            // the text only, and it would also change any literal "utf-16" in the content.
            return stringBuilder.ToString().Replace("utf-16", "utf-8");
        }

    }
}
