using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Helper;
using Common.Utilities.Logging;
using Common.Utilities.Settings;

namespace Common.Utilities.Utilities
{
    internal class CrossPlatformUtilities : ICrossPlatformUtilities
    {
        private static ICrossPlatformUtilities _utility = null;

        public static ICrossPlatformUtilities Utility
        {
            get
            {
                // Lazily creates the shared instance; both constructors also overwrite it, so the
                // most recently constructed object (or the injected utility) becomes the shared
                // one.
                return (_utility == null) ? _utility = new CrossPlatformUtilities() : _utility;
            }
        }

        #region Injection

        internal static void InjectForUnitTesting(ICrossPlatformUtilities utility)
        {
            _utility = utility;
        }

        #endregion

        public CrossPlatformUtilities(ICrossPlatformUtilities utility)
        {
            _utility = utility;
        }


        public CrossPlatformUtilities()
        {
            _utility = this;
        }

        /// <summary>
        /// Generates the message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns></returns>
        public CrossPlatformDialogResults GenerateMessageBox(string message, string caption, CrossPlatformMessageBoxIcon icon = CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons buttons = CrossPlatformMessageBoxButtons.Ok)
        {
            MessageBoxIcon winIcon;
            // Maps by enum member name, ignoring case. When a name has no match, TryParse leaves
            // the default value (0) and the result is ignored, so unmatched values fall back
            // silently.
            Enum.TryParse(icon.ToString(), true, out winIcon);

            MessageBoxButtons winButtons;
            Enum.TryParse(buttons.ToString(), true, out winButtons);

            DialogResult resultButton = TopMessageBox.Show(message, caption, winButtons, winIcon);

            CrossPlatformDialogResults retVal;
            // A dialog result with no matching name becomes the default CrossPlatformDialogResults
            // value.
            Enum.TryParse(resultButton.ToString(), true, out retVal);

            return retVal;

        }

        /// <summary>
        /// Gets the cross platform device port.
        /// Plain Implemenation - will not work on mac
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetCrossPlatformDevicePort()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            List<string> ports = System.IO.Ports.SerialPort.GetPortNames().ToList();

            List<int> portNumbers = new List<int>();

            foreach(string port in ports)
            {
                int number;
                // Port names that are not "COM" followed by an integer are dropped. Sorting
                // numerically puts COM2 before COM10, which a string sort would not.
                if(int.TryParse(port.Replace("COM", ""), out number))
                {
                    portNumbers.Add(number);
                }
            }

            portNumbers.Sort();

            foreach(int portNumber in portNumbers)
            {
                // GetPortNames can repeat names, so duplicates are skipped to avoid an Add
                // exception. Key and value are both the port name, e.g. "COM3" -> "COM3".
                if (!options.ContainsKey("COM" + portNumber))
                {
                    options.Add("COM" + portNumber, "COM" + portNumber);
                }
            }
            
            return options;
        }


        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileFormat">The file format.</param>
        /// <returns></returns>
        public CrossPlatformDialogResults ShowOpenFileDialog(out string fileName, string fileFormat)
        {
            OpenFileDialog ofd = !string.IsNullOrWhiteSpace(fileFormat) ? new OpenFileDialog { Filter = fileFormat } : new OpenFileDialog();

            DialogResult resultButton = ofd.ShowDialog();

            // fileName is null unless the user confirmed with OK.
            fileName = (resultButton == DialogResult.OK) ? ofd.FileName : null;

            CrossPlatformDialogResults retVal;
            Enum.TryParse(resultButton.ToString(), true, out retVal);

            return retVal;
        }

        /// <summary>
        /// Gets the common application folder.
        /// </summary>
        /// <returns></returns>
        public static string GetCommonApplicationFolder()
        {
            return GetEdgeExpressInstallDirectory();
        }

        /// <summary>
        /// Gets the edge express install directory.
        /// </summary>
        /// <returns></returns>
        internal static string GetEdgeExpressInstallDirectory()
        {
            string edgeInstallFolder = string.Empty;

            try
            {
                // A missing binding, a settings read error, or an empty value all fall back to the
                // machine-wide common application data folder, so this never returns an empty
                // path.
                ISettings _machineScopeSettings = Ioc.Container.Get<ISettings>("EEPCInstallFolderSettings");
                edgeInstallFolder = _machineScopeSettings.Read("Software\\TelriLin\\EEPCInstallDirectory", SettingScope.Machine);
                if (string.IsNullOrEmpty(edgeInstallFolder))
                {
                    edgeInstallFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
            }
            catch (Exception)
            {
                edgeInstallFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            return edgeInstallFolder;
        }

        /// <summary>
        /// Applications the do events.
        /// </summary>
        public static void ApplicationDoEvents()
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Reads a string value of the registry key keyName (for example Software\XLCloud), null
        /// when the key or value is missing.
        /// </summary>
        public static string GetRegistryString(RegistryToUse registry, string keyName, string valueName)
        {
            return SettingsAccess.Settings.Read(keyName + "\\" + valueName, SettingScope.Machine);
        }

        /// <summary>
        /// Gets the cross platform path splitter character.
        /// </summary>
        /// <returns>The splitter character to use.</returns>
        public static char GetCrossPlatformPathSlitterCharacter()
        {
            // Always a backslash; the path handling here assumes Windows.
            return '\\';
        }


    }
}
