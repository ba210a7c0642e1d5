/*
 * Converts objects to and from XML text with XmlSerializer, in memory or through files, and builds
 * or reads single elements. Most failures are reported as a fallback value instead of an
 * exception: a new instance, null or false.
 */
using System;
using System.IO;
using System.Xml;

namespace Common.Utilities.Utilities
{
	public static class XmlUtilities
	{
		/// <summary>
		/// On any deserialization failure a reference type comes back as a new empty instance, so
		/// callers cannot tell bad XML from an empty model; a value type comes back as its default.
		/// The serializer is created before the try, so a type XmlSerializer cannot handle still
		/// throws.
		/// </summary>
		public static TObjectType DeseralizeXmlToModel<TObjectType>(string xmlData) where TObjectType : new()
		{
			var xtRead = new System.Xml.Serialization.XmlSerializer(typeof(TObjectType));
			var srRead = new StringReader(xmlData);
			try
			{
				var oResponse = (TObjectType)xtRead.Deserialize(srRead);
				return oResponse;
			}
			catch (Exception)
			{
				return default(TObjectType) == null ? new TObjectType() : default(TObjectType);
			}
		}

		public static string SeralizeModelToXml(object objectToSerialize)
		{
			// GetType runs before the try, so a null argument throws instead of returning null.
			var xsNewUpdater = new System.Xml.Serialization.XmlSerializer(objectToSerialize.GetType());
			try
			{
				using (var sw = new StringWriter())
				{
					xsNewUpdater.Serialize(sw, objectToSerialize);
					return sw.ToString();
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string ReadXmlElement(XmlNode node, string elementKey, string optionDefault = "")
		{
			// The indexer returns the first child element with that name, so later elements with
			// the same name are ignored.
			var nd = node[elementKey];
			if (nd != null)
				return nd.InnerText;

			// A null default and an empty default both give an empty string.
			return !String.IsNullOrEmpty(optionDefault) ? optionDefault : String.Empty;
		}

		public static XmlElement GenerateElement(XmlDocument xmlDocument, string name, string innerText)
		{
			var element = xmlDocument.CreateElement(name);
			element.InnerText = innerText;
			return element;
		}

		public static string ConvertCharactersToXmlEscaped(string originalString)
		{
			// The ampersand is replaced first because later replacements insert ampersands that
			// must not be escaped again: "<" must end as "&lt;", not "&amp;lt;".
			return originalString.Replace("&", "&amp;")
				.Replace("\"", "&quot;")
				.Replace("'", "&apos;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;");
		}

		// Writes an object to a file.
		public static bool WriteToXml(object o, string filename)
		{
			// Serializes into memory first, so nothing is written when serialization fails; any
			// failure, file errors included, gives false.
			try
			{
				// Create the serializer
				var oSerializer = new System.Xml.Serialization.XmlSerializer(o.GetType());

				// Serialize the object
				TextWriter oWriter = new StringWriter();
				oSerializer.Serialize(oWriter, o);

				// Write it to a file
				File.WriteAllText(filename, oWriter.ToString());
			}
			catch
			{
				return false;
			}
			return true;
		}

		// Reads an object from a file
		public static object ReadFromXml(string filename, Type type)
		{
			// Make sure the file exists
			try
			{
				// A missing file and a failed read or deserialization both give null, so callers
				// cannot tell them apart.
				if (!File.Exists(filename))
				{
					return null;
				}

				// Otherwise, read in the existing settings from the file
				var oSerializer = new System.Xml.Serialization.XmlSerializer(type);
				string sr = File.ReadAllText(filename);
				TextReader oReader = new StringReader(sr);

				// Return the deserialized object
				return oSerializer.Deserialize(oReader);
			}
			catch
			{
				return null;
			}
		}
	}
}
