namespace BravaTo
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using System.Configuration.Install;
    using System.ServiceProcess;


    /// <summary>
    /// RunInstaller(true) lets InstallUtil find this class. It installs the service as LocalSystem
    /// with automatic start. Its ServiceName must match the one set in
    /// BravaTo.InitializeComponent.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;

        /// <summary>
        /// Service Process Installer
        /// </summary>
        private ServiceProcessInstaller OEUInstallerServiceProcessInstaller;

        /// <summary>
        /// TelriLin Installer Service
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private ServiceInstaller BravaTo;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        /// <inheritdoc />
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OEUInstallerServiceProcessInstaller = new ServiceProcessInstaller();
            this.BravaTo = new ServiceInstaller();

            // 
            // OEUInstallerServiceProcessInstaller
            // 
            // ReSharper disable once InconsistentNaming
            this.OEUInstallerServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.OEUInstallerServiceProcessInstaller.Password = null;
            this.OEUInstallerServiceProcessInstaller.Username = null;

            // 
            // BravaTo
            // 
            this.BravaTo.Description = "TelriLin Updater Installer Service Installs TelriLin Software";
            this.BravaTo.DisplayName = "TelriLin Updater Installer Service";
            // ReSharper disable once InconsistentNaming
            this.BravaTo.ServiceName = "TelriLin Updater Installer Service";
            this.BravaTo.StartType = ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(
                new Installer[]
                    {
                        this.OEUInstallerServiceProcessInstaller,
                        this.BravaTo
                    });
        }

        #endregion
    }
}
