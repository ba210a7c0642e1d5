using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Reflection;
using System.IO;
using Common.Utilities.Ioc;
using Common.Utilities.Utilities;

namespace NORNEZA.Services.Host
{
    public partial class RCMAboutForm : Form
    {
        private string aboutText;
       
        public RCMAboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RCMAboutForm"/> class.
        /// </summary>
        /// <param name="aboutText">About text.</param>
        public RCMAboutForm(string aboutText)
        {
            InitializeComponent();
            this.aboutText = aboutText;
            // Only this constructor hooks PrintPage and creates the save dialog.
            printDocument1.PrintPage +=new System.Drawing.Printing.PrintPageEventHandler(printDocument1_PrintPage);
            this._saveRcmLicenseDialog = new SaveFileDialog();
           
        }

        #region Private Methods
        /// <summary>
        /// Handles the Load event of the RCMAboutForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RCMAboutForm_Load(object sender, EventArgs e)
        {
            // Text is set before centring because the AutoSize label's Width follows its text.
            this.versionLabel.Text = aboutText;
            // Integer centring: with the borderless form at 759 wide and the label at 577, Left =
            // 379 - 288 = 91.
            versionLabel.Left = this.Width/2 - versionLabel.Width/2;
            versionLabel.BackColor = Color.White;
            this.licenseLabel.Left = this.Width/2 - licenseLabel.Width/2;
            this.fileVersionLabel.Left = this.Width / 2 - fileVersionLabel.Width / 2;
        }

        /// <summary>
        /// Handles the Click event of the aboutBg control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The form has no border or title bar, so a click on the background or the version
            // text is the way to close it.
            Close();
        }

        /// <summary>
        /// Handles the Click event of the versionLabel control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void versionLabel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the LinkClicked event of the fileVersionLabel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void fileVersionLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            string path;
            // The first line of VersionInfo.cfg names the subfolder that holds PinPadDevice2.dll.
            // For example, " 9.1 " becomes ...\XpressLink2\9.1. An empty file gives null here and
            // falls back to "1.0".
            using (StreamReader sr = new StreamReader(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"XpressLink2",
                                                                    @"VersionInfo.cfg")))
            {
                string val = sr.ReadLine();
                path = val != null ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XpressLink2", val.Trim())
                                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"XpressLink2",
                                                    @"1.0");
            }
            StringBuilder versionString = new StringBuilder();
            versionString.AppendLine("Installed RCM File Versions:");
            versionString.AppendLine();
            // Resolved from the container on every click rather than in the constructor.
            _fileUtilities = Common.Utilities.Ioc.Container.Get<IFileUtilities>();
            // RCM.exe and Xpresslink2.dll are read beside the running assembly, unlike
            // PinPadDevice2.dll.
            versionString.AppendLine("RCM.exe:\t\t" + _fileUtilities.GetFileVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\RCM.exe"));
            versionString.AppendLine("XpressLink2.dll:\t" + _fileUtilities.GetFileVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Xpresslink2.dll"));
            versionString.AppendLine("PinPadDevice2.dll:\t" + _fileUtilities.GetFileVersionInfo(path + @"\PinPadDevice2.dll"));
            MessageBox.Show(versionString.ToString(), "RCM File Versions", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Handles the LinkClicked event of the licenseLabel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void licenseLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ReadDocument();
            licensePreviewDialog.ShowDialog();
        }

        /// <summary>
        /// Handles the SaveClicked event of the printPreview control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void printPreview_SaveClicked(object sender, System.EventArgs e)
        {
             _saveRcmLicenseDialog.Filter = "txt files (*.txt)|*.txt";
            
            try
            {
                if (_saveRcmLicenseDialog.ShowDialog() == DialogResult.OK)
                {
                    // PrintPage resets stringToPrint to the full text after the last page, so once
                    // the preview has rendered it this holds the whole licence.
                    File.WriteAllText(_saveRcmLicenseDialog.FileName, stringToPrint);
                }
            }
            catch (Exception exception)
            {
                // Failures such as a denied path are reported here and leave the preview open.
                MessageBox.Show("Unable to save EULA at this time. Please try again.", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the printPreview control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void printPreview_PrintClick(object sender, System.EventArgs e)
        {
            try
            {
                licensePrintDialog.AllowSomePages = true;
                licensePrintDialog.ShowHelp = true;
                licensePrintDialog.Document = printDocument1;
                // Printing runs PrintPage again, starting from the reset string.
                if (licensePrintDialog.ShowDialog() == DialogResult.OK)
                    printDocument1.Print();
            }
            catch (Exception exception)
            {
            }
        }
       
        /// <summary>
        /// Must run before the preview is shown, because the preview renders its pages through
        /// printDocument1_PrintPage.
        /// </summary>
        private void ReadDocument()
        {

            printDocument1.DocumentName = "RCM License Agreement";
            documentContents = Properties.Resources.LICENSE; 
            // Preview and printing both consume stringToPrint page by page, so it is refilled with
            // the whole licence before each preview.
            stringToPrint = documentContents;
        }

        /// <summary>
        /// Handles the PrintPage event of the printDocument1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Drawing.Printing.PrintPageEventArgs"/> instance containing the event data.</param>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            int charactersOnPage= 0;
            int linesPerPage = 0;

            // Sets the value of charactersOnPage to the number of characters 
            // of stringToPrint that will fit within the bounds of the page.
            e.Graphics.MeasureString(stringToPrint, this.Font,
                e.MarginBounds.Size, StringFormat.GenericTypographic,
                out charactersOnPage, out linesPerPage);

           
            // Only the first charactersOnPage characters fit in MarginBounds, so the rest is
            // clipped. Font, format and bounds must match the MeasureString call, or text is
            // skipped or repeated between pages.
            e.Graphics.DrawString(stringToPrint, this.Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);

            // Remove the portion of the string that has been printed.
            stringToPrint = stringToPrint.Substring(charactersOnPage);
            

            // Check to see if more pages are to be printed.
            e.HasMorePages = (stringToPrint.Length > 0);

            // If there are no more pages, reset the string to be printed.
            if (!e.HasMorePages)
                stringToPrint = documentContents;
        }

        /// <summary>
        /// Created in the field initializer so that it already exists when InitializeComponent
        /// assigns it as the preview dialog's Document.
        /// </summary>
        private System.Drawing.Printing.PrintDocument printDocument1 = new System.Drawing.Printing.PrintDocument();
        private string documentContents;
        private SaveFileDialog _saveRcmLicenseDialog;
        private string stringToPrint;
        private IFileUtilities _fileUtilities; 

        #endregion Private Methods
        
    }
}
