using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Common.Utilities.Settings
{
    /// <summary>
    /// Keeps name/value pairs in an XML file, one &lt;Setting Name="..."&gt;value&lt;/Setting&gt;
    /// element each. The file holds one set of values for the application, so the scope is not
    /// used. Without arguments the file is %ProgramData%\XpressLink2\Settings.xml. A missing
    /// file or setting reads as null; the file and its folder are created on the first write.
    /// </summary>
    internal class XmlSettings : ISettings
    {
        private readonly string _filePath;
        private readonly string _settingsName;

        public XmlSettings()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XpressLink2", "Settings.xml"), "XpressLink2")
        {
        }

        /// <param name="filePath">The full path of the settings file.</param>
        /// <param name="settingsName">The name written on the root element of a new file.</param>
        public XmlSettings(string filePath, string settingsName)
        {
            _filePath = filePath;
            _settingsName = settingsName;
        }

        public string Read(string name, SettingScope scope)
        {
            return Find(Load(), name)?.Value;
        }

        public bool Write(string name, string value, SettingScope scope, string type = "string")
        {
            try
            {
                var document = Load();
                var setting = Find(document, name);
                if (setting == null)
                {
                    setting = new XElement("Setting", new XAttribute("Name", name));
                    document.Root.Add(setting);
                }
                setting.Value = value ?? string.Empty;
                Save(document);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Delete(string name, SettingScope scope)
        {
            try
            {
                var document = Load();
                Find(document, name)?.Remove();
                Save(document);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private XDocument Load()
        {
            return File.Exists(_filePath)
                ? XDocument.Load(_filePath)
                : new XDocument(new XElement("Settings", new XAttribute("Name", _settingsName)));
        }

        private void Save(XDocument document)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            document.Save(_filePath);
        }

        private static XElement Find(XDocument document, string name)
        {
            return document.Root.Elements("Setting").FirstOrDefault(e => (string)e.Attribute("Name") == name);
        }
    }
}
