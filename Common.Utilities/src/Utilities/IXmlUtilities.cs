/*
 * XML helpers in two groups. The first covers typed serialisation of models, node lookups by
 * element key, element creation and character escaping. The second holds older routines that write
 * an object to a file or read one back from a file or string by runtime Type.
 */
using System;
using System.Xml;

namespace Common.Utilities.Utilities
{
    internal interface IXmlUtilities
    {
        // Modern (.NET 4.5 or newer) routines
        TObjectType DeseralizeXmlToModel<TObjectType>(string xmlData) where TObjectType : new();
        string SeralizeModelToXml(object objectToSerialize);
        string GetXmlNodeString(string xmlData, string elementKey);
        string GetXmlNodeValue(string xmlData, string elementKey);
        string ReadXmlElement(XmlNode node, string elementKey, string optionDefault = "");
        XmlElement GenerateElement(XmlDocument xmlDocument, string name, string innerText);
        string ConvertCharactersToXmlEscaped(string originalString);
        // Older raw routines
        bool WriteToXml(object o, string filename);
        /// <summary>
        /// These return object, so callers must cast the result to the Type they passed in.
        /// </summary>
        object ReadFromXml(string filename, Type type);
        object ReadFromXmlString(string xmlData, Type type);
    }
}
