/*
 * Command-line entry point of the install helper. Main reads Name:value arguments through
 * CommandLineArgsUtilities and then runs either the install steps in Commit or the file deletion
 * in Uninstall. Commit runs in a fixed order: shared settings scope, folder permissions, pin pad
 * update, certificate serial deletion, web service setup, USB driver install and the TLS registry
 * change. A UILevel of 2 means silent mode, which hides message boxes and picks the silent pin pad
 * updater. Main sets the static helper fields, so Commit and HandleRegistryNeeds need Main to run
 * first.
 */
using System;
using System.IO;
using NORNEZA.Services.Host.Dependancies;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using RcmInstallHelper.Settings;
using RcmInstallHelper.UI;
using RcmInstallHelper.Utilities;
using System.Windows.Forms;
using System.Collections.Generic;

namespace RcmInstallHelper
{
    public class RcmInstallHelper
    {
        private static Helper _helper; 
        private static IngenicoUtilities _ingenicoUtilities; 
        private static IRcmWebServiceSetup _rcmWebServiceSetup;

        private static void Main(string[] args)
        {
            //Windows Installer Internals https://msdn.microsoft.com/en-us/library/cc185688(v=vs.90).aspx
            _helper = new Helper();
            _ingenicoUtilities = new IngenicoUtilities();
            _rcmWebServiceSetup = new RcmWebServiceSetup();
            // The args are joined and split again, and only tokens with a colon are kept. So
            // "Uninstall:true" gives key UNINSTALL with value "true", and a bare flag is dropped.
            CommandLineArgsUtilities.AssignEventArgs(string.Join(" ", args));
            string settingScope;

            var uninstall = false;
            // A value that isn't a bool, such as "yes", makes TryParse set false, so the install
            // path runs.
            if (CommandLineArgsUtilities.CheckArgExists("Uninstall"))
                bool.TryParse(CommandLineArgsUtilities.ReturnArgValue("Uninstall"), out uninstall);

            var uiLevel = 0;
            // A value that isn't a number leaves uiLevel at 0, which is not silent.
            if (CommandLineArgsUtilities.CheckArgExists("UILevel"))
                int.TryParse(CommandLineArgsUtilities.ReturnArgValue("UILevel"), out uiLevel);

            if (CommandLineArgsUtilities.CheckArgExists("SettingScope"))
                settingScope = CommandLineArgsUtilities.ReturnArgValue("SettingScope");
            else
                settingScope = "Machine";

            if (!uninstall)
            {
                Commit(uiLevel, settingScope);
            }
            else {
                Uninstall(); 
            }
        }

        private static void Uninstall() {
            DeleteFiles(); 
            
        }

        private static void DeleteFiles() {
            var files = new List<string>(); 
            files.Add("localsystem.renvitix.com.pfx");
            files.Add("RcmService.dll"); 

            foreach(var file in files) {
                // The full path is the XpressLink2 folder under common application data, a
                // backslash, and the file name.
                var folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"XpressLink2")+ @"\" + file;
                if (File.Exists(folderName))
                    File.Delete(folderName);                    
            }
        }

        public static void Commit(int uiLevel, string settingScope)
        {
            var folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"XpressLink2");

            // Only the exact value 2 means silent. Any other level shows dialogs.
            var silentMode = uiLevel == 2;

            SettingScope scope;
            // A scope string that doesn't parse falls back to Machine.
            if (!Enum.TryParse(settingScope, out scope))
                scope = SettingScope.Machine;
            var settingsWarning = new SetSharedSettingsDurringInstallation(new SharedSettingsWarningUi(), SettingsAccess.SettingsConfiguration);
            // Passes whether the process runs in a Remote Desktop (Terminal Server) session along
            // with the silent flag and the scope.
            settingsWarning.UpdateSharedSettings(silentMode, scope, SystemInformation.TerminalServerSession);

            //We need to set permission of the settings for the folder of all users. Otherwise, non-admin users will not be able to change it.
            FolderUtilities.GrantFullAccessToAllUsers(folderName);

            //Update the pin pad device
            RunPpdDeviceUpdate(folderName, silentMode);
            
            // This value is always deleted at Machine scope, whatever scope was chosen above.
            SettingsAccess.Settings.Delete(@"Software\TelriLin\RCM\CertificateSerialNumber", SettingScope.Machine);
            


            // A failure is only reported when not silent, and the remaining steps still run.
            if (!_rcmWebServiceSetup.HandleRcmServiceSetup() && !silentMode)
            {
                MessageBox.Show("Issue with certificate and binding, please verify installation was run as an Administrator");
            }

            _ingenicoUtilities.RunIngenicoUsbDriverInstall(folderName, silentMode);
           
            HandleRegistryNeeds(silentMode);
        }


        private static void RunPpdDeviceUpdate(string foldername, bool silentMode)
        {
            string ppd2Path;
            var processName = @"PPD2UpdateDevice";
            var arg = string.Empty;

            // Silent mode uses a separate executable with /S. processName is set to match that
            // executable's name without extension.
            if (silentMode)
            {
                arg = "/S";
                ppd2Path = Path.Combine(foldername, @"PinPadDevice\DeviceUpdate", "PPD2UpdateDeviceSilent.exe");
                processName = @"PPD2UpdateDeviceSilent";
            }
            else
            {
                ppd2Path = Path.Combine(foldername, @"PinPadDevice\DeviceUpdate", "PPD2UpdateDevice.exe");
            }

            // When the updater isn't on disk, this step is skipped without any message.
            if (File.Exists(ppd2Path))
            {
                // When not silent, arg is empty, so the command line ends with a space after the
                // path.
                RunProcessAsUser.LaunchAndWaitForExit($"{ppd2Path} {arg}", processName);
            }
        }

        public static void HandleRegistryNeeds(bool silentMode)
        {
            // The bool from HandleTlsRegistryChange isn't used here.
            _helper.HandleTlsRegistryChange(silentMode);
        }






    }
}
