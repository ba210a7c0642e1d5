using System;
using System.Windows.Forms;
using System.Windows.Media.Animation;
namespace NORNEZA.Services.Host
{
    partial class RCMAboutForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMAboutForm));
            this.aboutBg = new System.Windows.Forms.PictureBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.licenseLabel = new System.Windows.Forms.LinkLabel();
            this.fileVersionLabel = new System.Windows.Forms.LinkLabel();
            this.licensePreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
            this.licensePrintDialog = new System.Windows.Forms.PrintDialog();
            ((System.ComponentModel.ISupportInitialize)(this.aboutBg)).BeginInit();
            this.SuspendLayout();
            // 
            // aboutBg
            // 
            this.aboutBg.BackColor = System.Drawing.SystemColors.HotTrack;
            this.aboutBg.Image = global::NORNEZA.Services.Host.Properties.Resources.about_new;
            this.aboutBg.Location = new System.Drawing.Point(4, 5);
            this.aboutBg.Margin = new System.Windows.Forms.Padding(0);
            this.aboutBg.Name = "aboutBg";
            this.aboutBg.Size = new System.Drawing.Size(750, 625);
            this.aboutBg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.aboutBg.TabIndex = 0;
            this.aboutBg.TabStop = false;
            this.aboutBg.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // versionLabel
            // 
            this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionLabel.AutoSize = true;
            this.versionLabel.BackColor = System.Drawing.Color.White;
            this.versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.125F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLabel.Location = new System.Drawing.Point(112, 303);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(577, 93);
            this.versionLabel.TabIndex = 1;
            this.versionLabel.Text = "RCM Version 2.1 Release 3 Build 25\r\nXpressLink2 Version 9.1 Release 3 Build 34\r\nP" +
                "inPadDevice2 Version 9.1 Release 3 Build 55";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.versionLabel.Click += new System.EventHandler(this.versionLabel_Click);
            // 
            // licenseLabel
            // 
            this.licenseLabel.ActiveLinkColor = System.Drawing.SystemColors.ActiveCaption;
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.BackColor = System.Drawing.Color.White;
            this.licenseLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.licenseLabel.LinkColor = System.Drawing.SystemColors.Highlight;
            this.licenseLabel.Location = new System.Drawing.Point(189, 547);
            this.licenseLabel.Name = "licenseLabel";
            this.licenseLabel.Size = new System.Drawing.Size(393, 25);
            this.licenseLabel.TabIndex = 2;
            this.licenseLabel.TabStop = true;
            this.licenseLabel.Text = "View RCM Software License Agreement";
            this.licenseLabel.VisitedLinkColor = System.Drawing.SystemColors.Highlight;
            this.licenseLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.licenseLabel_LinkClicked);
            // 
            // fileVersionLabel
            // 
            this.fileVersionLabel.AutoSize = true;
            this.fileVersionLabel.BackColor = System.Drawing.Color.White;
            this.fileVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.875F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fileVersionLabel.LinkColor = System.Drawing.SystemColors.Highlight;
            this.fileVersionLabel.Location = new System.Drawing.Point(270, 500);
            this.fileVersionLabel.Name = "fileVersionLabel";
            this.fileVersionLabel.Size = new System.Drawing.Size(238, 25);
            this.fileVersionLabel.TabIndex = 3;
            this.fileVersionLabel.TabStop = true;
            this.fileVersionLabel.Text = "File Version Information";
            this.fileVersionLabel.VisitedLinkColor = System.Drawing.SystemColors.Highlight;
            this.fileVersionLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.fileVersionLabel_LinkClicked);
            // 
            // licensePreviewDialog
            // 
            this.licensePreviewDialog.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.licensePreviewDialog.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.licensePreviewDialog.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.licensePreviewDialog.ClientSize = new System.Drawing.Size(400, 300);
            this.licensePreviewDialog.Enabled = true;
            this.licensePreviewDialog.Icon = ((System.Drawing.Icon)(resources.GetObject("licensePreviewDialog.Icon")));
            this.licensePreviewDialog.Name = "licensePreviewDialog";
            this.licensePreviewDialog.Visible = false;
            this.licensePrintDialog.UseEXDialog = true;
            this.licensePreviewDialog.Text = "RCM License Agreement";
            this.licensePreviewDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.licensePreviewDialog.PrintPreviewControl.Zoom = 1;
            this.licensePreviewDialog.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.licensePreviewDialog.Document = printDocument1;
            this.licensePreviewDialog.PrintPreviewControl.Rows = 6;
            // Mono's PrintPreviewDialog holds a ToolBar, not .NET's ToolStrip: there it keeps its own buttons.
            if (licensePreviewDialog.Controls[1] is ToolStrip) {
            // Copy the print button image into a new print button with its own click handler
            System.Windows.Forms.ToolStripButton printButton = new ToolStripButton();
            printButton.Image = ((ToolStrip)licensePreviewDialog.Controls[1]).ImageList.Images[0];
            printButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            printButton.Click += new EventHandler(printPreview_PrintClick);
            // Remove the original print button
            ((ToolStrip)licensePreviewDialog.Controls[1]).Items.RemoveAt(0);
            // Insert the new print button back into the button strip
            ((ToolStrip)licensePreviewDialog.Controls[1]).Items.Insert(0, printButton);
            // Add a new save button to the button strip
            System.Windows.Forms.ToolStripButton saveButton = new ToolStripButton();
            saveButton.Image = Properties.Resources.save;
            saveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            saveButton.Click += new EventHandler(printPreview_SaveClicked);
            ((ToolStrip)licensePreviewDialog.Controls[1]).Items.Insert(0, saveButton);
            }

            // 
            // RCMAboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.MidnightBlue;
            this.ClientSize = new System.Drawing.Size(759, 634);
            this.Controls.Add(this.fileVersionLabel);
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.aboutBg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RCMAboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RCMAboutForm";
            this.Load += new System.EventHandler(this.RCMAboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.aboutBg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }        

        #endregion

        
        private System.Windows.Forms.PictureBox aboutBg;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.LinkLabel licenseLabel;
        private System.Windows.Forms.LinkLabel fileVersionLabel;
        private System.Windows.Forms.PrintPreviewDialog licensePreviewDialog;
        private System.Windows.Forms.PrintDialog licensePrintDialog;
        
    }
}
