/*
 * Two installer helpers that each write an embedded resource to disk before using it. One opens
 * the instruction PDF with its default program, or offers to save the PDF when registry keys for
 * an Adobe viewer can't be found. The other applies an embedded .reg file when a TLS 1.2 SCHANNEL
 * registry value reads empty, then may ask for a reboot.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Common.Utilities.Settings;
using RcmInstallHelper.Properties;

namespace RcmInstallHelper
{
    public class Helper
    {
        /// <summary>
        /// The checks go one registry level deeper each time: Software, then Adobe, then the
        /// Acrobat Reader or Acrobat key under Adobe.
        /// </summary>
        public void OpenInstructionPdf()
        {
            var softwareHive = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software");
            // This branch shows a plain message box and returns without opening a save dialog.
            if (softwareHive == null)
            {
                MessageBox.Show(@"Unable to determine if Adobe Acrobat or Reader is installed, cannot open file. Would you like to save the file instead?");
                return;
            }


            var adobeHive = softwareHive.OpenSubKey(@"Adobe");
            if (adobeHive == null)
            {
                var dialog = MessageBox.Show(@"Unable to determine if Adobe Acrobat or Reader is installed, cannot open file. Would you like to save the file instead?", @"PDF", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialog == DialogResult.Yes)
                {
                    var saveFileDialog = new SaveFileDialog();
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The dialog sets no filter or default extension, so the file is saved
                        // under exactly the name the user enters.
                        File.WriteAllBytes(saveFileDialog.FileName, Resources.RCM_Firefox_Instructions);
                    }
                }
                return;
            }


            var acrobatReader = adobeHive.OpenSubKey(@"Acrobat Reader");
            var acrobatPlugin = adobeHive.OpenSubKey(@"Acrobat");
            // Either key is enough to go on; the save offer appears only when both are missing.
            if (acrobatReader == null && acrobatPlugin == null)
            {
                var dialog = MessageBox.Show(@"Unable to determine if Adobe Acrobat or Reader is installed, cannot open file. Would you like to save the file instead?", @"PDF", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialog == DialogResult.Yes)
                {
                    var saveFileDialog = new SaveFileDialog();
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        File.WriteAllBytes(saveFileDialog.FileName, Resources.RCM_Firefox_Instructions);
                    }
                }
                return;
            }

            // A random name is used, and the PDF is written to the user's temp folder.
            var randomPdfName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".pdf");
            File.WriteAllBytes(randomPdfName, Resources.RCM_Firefox_Instructions);
            // Starting a .pdf path goes through the shell, so whatever program is registered for
            // .pdf opens it.
            var instructionProcess = Process.Start(randomPdfName);  


            
        }

        /// <summary>
        /// Returns true when the .reg file was applied and false when the read value has content.
        /// An empty or whitespace read counts as the value being absent.
        /// </summary>
        public bool HandleTlsRegistryChange(bool silentMode)
        {
            if (string.IsNullOrWhiteSpace(SettingsAccess.Settings.Read(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server\DisabledByDefault", SettingScope.Machine)))
            {
                //Copy and run the Tls 1.2 enabling file
                var pdqPath = Path.Combine(Path.GetTempPath(), "tls12.reg");
                File.WriteAllBytes(pdqPath, Resources.Tls12Enable);
                // regedit's /s switch imports without prompts. The path is quoted because the temp
                // folder may contain spaces.
                var acrobatReaderProcess = Process.Start("regedit.exe", string.Format("/s \"{0}\"", pdqPath));
                // Waiting keeps the import finished before the reboot notice or the return. The
                // null check covers Process.Start returning no process.
                acrobatReaderProcess?.WaitForExit();
                    // In silent mode the reboot notice is skipped, but the result is still true.
                    if (silentMode)
                    {
                        return true;
                    }

                MessageBox.Show("RCM requires a reboot of the system to complete the installation. Please restart your computer after the installation finishes.",

                        @"Please Restart", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                
                return true;
            }
            return false;
        }
    }
}
