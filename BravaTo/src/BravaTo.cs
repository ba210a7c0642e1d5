/*
 * Windows service host that builds the dependency container, takes the named logger and the
 * installer service from it, and starts the installer service when the service control manager
 * starts this service. The constructor's steps must run in order: bindings first, then the logger,
 * then the installer service.
 */
namespace BravaTo
{
    using System.ServiceProcess;

    using Common.Utilities.Ioc;
    using Common.Utilities.Logging;

    using global::BravaTo.Utilities;

    public class BravaTo : ServiceBase
    {
        private readonly ILogger _logger;

        private readonly IInstallerService _installerService;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public BravaTo()
        {
            // Bindings must exist before anything is resolved below. Repeated loads keep earlier
            // bindings, because each binding is guarded by a not-bound check.
            DependencyGraph.Load();

            this.InitializeComponent();

            // This name must match the one DependencyGraph binds the composite logger under.
            this._logger = Common.Utilities.Ioc.Container.Get<ILogger>("LoggerForOEUInstallService");

            this._logger.Log("Starting Services");

            try
            {
                // If resolution throws, the exception is logged and the field stays null, but
                // construction still completes.
                this._installerService = Common.Utilities.Ioc.Container.Get<IInstallerService>();
            }
            catch (System.Exception ex)
            {
                this._logger.LogException(ex, true);
            }

            this._logger.Log("Starting Services - Constructor Complete");
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                this._logger.Log($"Attempting to start the {this.ServiceName}");

                this._installerService.Start();
            }
            catch (System.Exception e)
            {
                // The exception is logged with only its message and is not rethrown. OnStart
                // therefore returns normally and the start is treated as successful.
                this._logger.Log($"Exception in starting the {this.ServiceName}{System.Environment.NewLine}{e.Message}", LoggingLevel.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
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
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "TelriLin Updater Installer Service";
        }

        #endregion
    }
}
