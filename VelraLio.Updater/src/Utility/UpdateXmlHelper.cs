/*
 * XmlSerializer wrappers that write an object to a file and read one back from a file or a string;
 * any failure gives false or null instead of an exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace VelraLio.Updater.Utility
{

    public static class UpdateXmlHelper
    {
        public static bool WriteToXml(object o, string filename)
        {
            try
            {
                // The serializer is built from the object's runtime type, so a null object fails
                // here and returns false.
                var objXmlSerializer = new XmlSerializer(o.GetType());
                TextWriter objStreamWriter = new StringWriter();
                objXmlSerializer.Serialize(objStreamWriter, o);
                File.WriteAllText(filename, objStreamWriter.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing file returns null, as does any read or deserialize error, so callers must
        /// check the result before casting it.
        /// </summary>
        public static object ReadFromXml(string filename, Type type)
        {
            try
            {
                if (!File.Exists(filename)) return null;
                var objXmlSerializer = new XmlSerializer(type);
                TextReader objStreamReader = new StringReader(File.ReadAllText(filename));
                return objXmlSerializer.Deserialize(objStreamReader);
            }
            catch
            {
                return null;
            }
        }

        public static object ReadFromXmlString(string xmlData, Type type)
        {
            try
            {
                var objXmlSerializer = new XmlSerializer(type);
                TextReader objStreamReader = new StringReader(xmlData);
                return objXmlSerializer.Deserialize(objStreamReader);
            }
            catch
            {
                return null;
            }
        }
    }
}
