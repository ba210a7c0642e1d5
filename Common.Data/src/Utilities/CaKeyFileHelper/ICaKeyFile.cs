using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Utilities.CaKeyFileHelper
{
    /// <summary>
    /// Defines what a key file should provide during the
    /// key file downlad operation.
    /// </summary>
    internal interface ICaKeyFile
    {
        /// <summary>
        /// Reads from Db
        /// </summary>
        Dictionary<string, Dictionary<string, CaKeyFile.CaKey>> ReadFromDb(out string fileVersion);

        /// <summary>
        /// Gets the Current Key File version
        /// </summary>
        /// <returns>Current Ca Key File Version</returns>
        string GetCurrentCaKeyFileVersion();

        /// <summary>
        /// Sets the DeviceVersion to the Current Version
        /// </summary>
        bool UpdateDeviceVersionToCurrent();

        /// <summary>
        /// Saves the Conent of the whole CA Key File to the MWLite database.
        /// </summary>
        /// <param name="version">Version to be used while saving contents</param>
        /// <param name="fileContents">Raw Contents of the CA File</param>
        /// <returns>Boolean indicating the status of the operation</returns>
        bool SaveCaKeyCsvData(string version, string fileContents);

        /// <summary>
        /// Tests whether the key file device update is required or not
        /// </summary>
        /// <returns>True or False</returns>
        bool CaKeyFileDeviceUpdateRequired();


        /// <summary>
        /// Settings are read and written by name; use the XLSettingName constants so callers agree
        /// on the key text.
        /// </summary>
        string LoadSetting(string settingName);
        bool SaveSetting(string settingName, string value);
                
        /// <summary>
        /// Declared directly on the interface rather than through IDisposable, so a using block
        /// cannot release an ICaKeyFile through this type.
        /// </summary>
        void Dispose();
    }
}
