/*
 * Supplies the virtual PIN pad's update-prompt switches from an XML settings file in the common
 * application folder. The file text is read once, on first use, and cached. If it can't be read, a
 * default document is built with both skip flags set to "true", written to disk and read back.
 * Each public getter then parses one named child of the VirtualDeviceSettings root as a Boolean,
 * and any failure yields false.
 */
using System.Security;
using System.Xml;
using static VelraLio.Hardware.PinPad.Helper.Utility;


namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    using System;
    using Common.Utilities.CommonInterfaces;

    internal class VirtualDeviceSettings
    {
        #region Private Variables

        private readonly ICommonIo _io;
        private readonly string settingsFileName;
        private string xmlData;
        /// <summary>
        /// Lazy cache. If GetXmlData returns an empty string, that value is non-null and stays
        /// cached, so the file is never retried; every later LoadXml on it throws and the getters
        /// report false.
        /// </summary>
        private string XmlData => xmlData ?? (xmlData = GetXmlData());
        public VirtualDeviceSettings(ICommonIo io)
        {
            _io = io;
            settingsFileName = _io.Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(),
                "XpressLink2",
                "PinPadDevice",
                "VirtualDevice",
                "VirtualDeviceSettings.xml");
        }
        #endregion

        #region Parser Logic
        private string GetXmlData()
        {
            try
            {
                return _io.File.ReadAllText(settingsFileName);
            }
            catch
            {
                // Any read failure, such as a missing file or folder, falls through to building
                // and saving a default file at the same path.
                return GenerateDefaultFile(settingsFileName);
            }
        }
        bool prompted;

        private string GenerateDefaultFile(string settingsFileName)
        {
            try
            {
               var xmlVirtualDeviceSettingsDoc = new XmlDocument();
                var xmlVirtualDeviceSettingsDeclaration = xmlVirtualDeviceSettingsDoc.CreateXmlDeclaration("1.0", "UTF-8",null);
                var rootxmlVirtualDeviceResponses = xmlVirtualDeviceSettingsDoc.DocumentElement;
                // DocumentElement is still null here, so InsertBefore with a null reference
                // appends the declaration as the first child. The root element appended next then
                // follows it.
                xmlVirtualDeviceSettingsDoc.InsertBefore(xmlVirtualDeviceSettingsDeclaration,rootxmlVirtualDeviceResponses);
                // <root>
                XmlElement xmlVirtualDeviceSettings = xmlVirtualDeviceSettingsDoc.CreateElement("VirtualDeviceSettings");
                xmlVirtualDeviceSettingsDoc.AppendChild(xmlVirtualDeviceSettings);
                //  <SkipCheckForCAKeyUpdates>
                XmlElement xmlSkipCAKeyUpdatePrompt = xmlVirtualDeviceSettingsDoc.CreateElement("SkipCheckForCAKeyUpdates");
                xmlSkipCAKeyUpdatePrompt.InnerText = "true";
                xmlVirtualDeviceSettings.AppendChild(xmlSkipCAKeyUpdatePrompt);
                // Comment
                XmlComment skipCAKeyUpdatePromptComment = xmlVirtualDeviceSettingsDoc.CreateComment("When SkipCheckForCAKeyUpdates is set to true, CA key update will be by-passed. " + 
                    "\n\t When SkipCheckForCAKeyUpdates is set to false or any other value, " + "\n\t " +
                    "CA key update prompt may be displayed and check for update will not be by-passed.");
                // Each explanatory XmlComment is placed directly before the element it describes.
                xmlVirtualDeviceSettings.InsertBefore(skipCAKeyUpdatePromptComment, xmlSkipCAKeyUpdatePrompt);
                //  <SkipCheckForFormsUpdates>
                XmlElement xmlSkipFormsUpdatePrompt = xmlVirtualDeviceSettingsDoc.CreateElement("SkipCheckForFormsUpdates");
                xmlSkipFormsUpdatePrompt.InnerText = "true";
                xmlVirtualDeviceSettings.AppendChild(xmlSkipFormsUpdatePrompt);
                // Comment
                XmlComment skipFormsUpdatePromptComment = xmlVirtualDeviceSettingsDoc.CreateComment("When SkipCheckForFormsUpdates is set to true,Forms update will be by-passed. " +
                    "\n\t When SkipCheckForFormsUpdates is set to false or any other value, " + "\n\t " +
                    "Forms update prompt may be displayed and check for update will not be by-passed.");
                // InsertAfter the CA key element puts this comment between the two settings,
                // immediately before SkipCheckForFormsUpdates. The result is comment, CA key flag,
                // comment, Forms flag.
                xmlVirtualDeviceSettings.InsertAfter(skipFormsUpdatePromptComment, xmlSkipCAKeyUpdatePrompt);
                
                //</Root>
                SaveFormatedXmlToFile(xmlVirtualDeviceSettingsDoc, settingsFileName);
                
                // Reading the saved file back means the cached text is exactly what is on disk.
                // The save goes through XmlWriter directly, while this read uses the injected _io.
                return _io.File.ReadAllText(settingsFileName);
            }
            catch (Exception ex)
            {
                // A failure while building or saving returns an empty string, so callers get false
                // rather than an exception.
                Log.LogError(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// This method will save the Virtual Device settings to the current Virtual Device settings file.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown as a result of either the xmlVirtualDeviceSettingsDoc) or the fileName being null.</exception>
        /// <exception cref="ArgumentException">Thrown as a result of the either the xmlVirtualDeviceSettingsDoc root node or the fileName being empty.</exception>
        internal void SaveFormatedXmlToFile(XmlDocument xmlVirtualDeviceSettingsDoc, string fileName)
        {
            // Indent makes the generated file readable and hand-editable.
            XmlWriterSettings xmlVirtualDeviceSettingsDocFormat = new XmlWriterSettings { Indent = true };
            // XmlWriter.Create with a path creates or overwrites the file. Any exception, such as
            // a missing directory, propagates to the caller.
            var xmlVirtualDeviceSettingsDocWriter = XmlWriter.Create(fileName, xmlVirtualDeviceSettingsDocFormat);
            xmlVirtualDeviceSettingsDoc.Save(xmlVirtualDeviceSettingsDocWriter);
            xmlVirtualDeviceSettingsDocWriter.Close();
            xmlVirtualDeviceSettingsDocWriter.Dispose();
        }

		
		/// <summary>
        /// Get the Skip Virtual Device update setting. 
        /// When True prompts will be off. 
        /// </summary>
        /// <returns></returns>
        public bool GetCAKeyUpdateSettings()
        {
            // The ResponseCodes result is discarded. A missing node, a missing root or unparsable
            // text all surface only as false.
            bool skipPromptFromSettingsFile; 
            GetVirtualDeviceUpdateSettings(out skipPromptFromSettingsFile, "SkipCheckForCAKeyUpdates");
            return skipPromptFromSettingsFile;
        }

        /// <summary>
        /// Get the Skip Virtual Device update setting. 
        /// When True prompts will be off. 
        /// </summary>
        /// <returns></returns>
        public bool GetFormsUpdateSettings()
        {
            bool skipPromptFromSettingsFile;
            GetVirtualDeviceUpdateSettings(out skipPromptFromSettingsFile, "SkipCheckForFormsUpdates");
            return skipPromptFromSettingsFile;
        }

		/// <summary>
        /// This method will retrieve and return the Virtual Device update setting.
        /// When True prompts will be off.
        /// </summary>
        /// <returns></returns>
        private ResponseCodes GetVirtualDeviceUpdateSettings(out bool skipVirtualDeviceUpdatePrompt ,string settingsKeyName)
        {
            // Set before the try so every early return and the catch report "do not skip".
            skipVirtualDeviceUpdatePrompt = false;
            try
            {
                var xmlVirtualDeviceSettingsDoc = new XmlDocument();
                xmlVirtualDeviceSettingsDoc.LoadXml(XmlData);
                // Selects the document's root element by name. A file whose root is named
                // differently makes both settings read as false.
                XmlNode root = xmlVirtualDeviceSettingsDoc.SelectSingleNode("VirtualDeviceSettings");
                if (root == null) return ResponseCodes.NotSupportedByDevice;
                XmlNode node = root.SelectSingleNode(settingsKeyName);
                if (node == null) return ResponseCodes.NotSupportedByDevice;
                if (node != null)
                {
                    // Only "true" or "false", in any case, parse. Any other text such as "yes" or
                    // "1" fails and leaves the out value false, returning NotSupportedByDevice.
                    if (!Boolean.TryParse(node.InnerText.ToLower(), out skipVirtualDeviceUpdatePrompt))
                    {
                        return ResponseCodes.NotSupportedByDevice;
                    }
                    return ResponseCodes.Success;
                }
                Log.LogError("Virtual Device Settings could not be found or read.");
                return ResponseCodes.NotSupportedByDevice;
            }
            catch (Exception ex)
            {
                Log.LogError(ex.ToString());
                return ResponseCodes.NotSupportedByDevice;
            }
        }
        #endregion
    }
}
