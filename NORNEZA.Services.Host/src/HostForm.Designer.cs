namespace NORNEZA.Services.Host
{
    internal partial class HostForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuItemDeviceSetup;
        private System.Windows.Forms.ToolStripMenuItem menuItemExit;
        private System.Windows.Forms.ToolStripMenuItem menuItemAbout;
        private System.Windows.Forms.ToolStripMenuItem menuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem menuItemPortConfigure;
        private System.Windows.Forms.ToolStripMenuItem menuItemStatus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSharedUserSettings;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemUserSpecificSettings;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSystemWideSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorUserSettings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HostForm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorUserSettings = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemSharedUserSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemUserSpecificSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSystemWideSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeviceSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPortConfigure = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Text = "notifyIcon";
            this.notifyIcon.Visible = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemStatus,
            this.toolStripSeparatorUserSettings,
            this.toolStripMenuItemSharedUserSettings,
            this.toolStripSeparator1,
            this.menuItemAbout,
            this.menuItemDeviceSetup,
            this.menuItemPortConfigure,
            this.menuItemHelp,
            this.menuItemExit});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(233, 170);
            // 
            // menuItemStatus
            // 
            this.menuItemStatus.Enabled = false;
            this.menuItemStatus.Name = "menuItemStatus";
            this.menuItemStatus.Size = new System.Drawing.Size(232, 22);
            // 
            // toolStripSeparatorUserSettings
            // 
            this.toolStripSeparatorUserSettings.Name = "toolStripSeparatorUserSettings";
            this.toolStripSeparatorUserSettings.Size = new System.Drawing.Size(229, 6);
            // 
            // toolStripMenuItemSharedUserSettings
            // 
            this.toolStripMenuItemSharedUserSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemUserSpecificSettings,
            this.toolStripMenuItemSystemWideSettings});
            this.toolStripMenuItemSharedUserSettings.Enabled = false;
            this.toolStripMenuItemSharedUserSettings.Image = global::NORNEZA.Services.Host.Properties.Resources.user;
            this.toolStripMenuItemSharedUserSettings.Name = "toolStripMenuItemSharedUserSettings";
            this.toolStripMenuItemSharedUserSettings.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItemSharedUserSettings.Text = "Shared Settings Configuration";
            // 
            // toolStripMenuItemUserSpecificSettings
            // 
            this.toolStripMenuItemUserSpecificSettings.CheckOnClick = true;
            this.toolStripMenuItemUserSpecificSettings.Enabled = false;
            this.toolStripMenuItemUserSpecificSettings.Name = "toolStripMenuItemUserSpecificSettings";
            this.toolStripMenuItemUserSpecificSettings.Size = new System.Drawing.Size(142, 22);
            this.toolStripMenuItemUserSpecificSettings.Text = "User Specific";
            this.toolStripMenuItemUserSpecificSettings.Click += new System.EventHandler(this.toolStripMenuItemUserSpecificSettings_Click);
            // 
            // toolStripMenuItemSystemWideSettings
            // 
            this.toolStripMenuItemSystemWideSettings.CheckOnClick = true;
            this.toolStripMenuItemSystemWideSettings.Enabled = false;
            this.toolStripMenuItemSystemWideSettings.Name = "toolStripMenuItemSystemWideSettings";
            this.toolStripMenuItemSystemWideSettings.Size = new System.Drawing.Size(142, 22);
            this.toolStripMenuItemSystemWideSettings.Text = "System Wide";
            this.toolStripMenuItemSystemWideSettings.Click += new System.EventHandler(this.toolStripMenuItemSystemWideSettings_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(229, 6);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Image = global::NORNEZA.Services.Host.Properties.Resources.about;
            this.menuItemAbout.Name = "menuItemAbout";
            this.menuItemAbout.Size = new System.Drawing.Size(232, 22);
            this.menuItemAbout.Text = "About";
            // 
            // menuItemDeviceSetup
            // 
            this.menuItemDeviceSetup.Name = "menuItemDeviceSetup";
            this.menuItemDeviceSetup.Size = new System.Drawing.Size(232, 22);
            this.menuItemDeviceSetup.Text = "Device Configure";
            this.menuItemDeviceSetup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // menuItemPortConfigure
            // 
            this.menuItemPortConfigure.Name = "menuItemPortConfigure";
            this.menuItemPortConfigure.Size = new System.Drawing.Size(232, 22);
            this.menuItemPortConfigure.Text = "Port Configure";
            this.menuItemPortConfigure.Click += new System.EventHandler(this.menuItemPortConfigure_Click);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Image = global::NORNEZA.Services.Host.Properties.Resources.telrilin_rcm_help;
            this.menuItemHelp.Name = "menuItemHelp";
            this.menuItemHelp.Size = new System.Drawing.Size(232, 22);
            this.menuItemHelp.Text = "Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Image = ((System.Drawing.Image)(resources.GetObject("menuItemExit.Image")));
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.Size = new System.Drawing.Size(232, 22);
            this.menuItemExit.Text = "Exit";
            // 
            // HostForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "HostForm";
            this.ShowInTaskbar = false;
            this.Text = "HostForm";
            this.Load += new System.EventHandler(this.HostForm_Load);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
