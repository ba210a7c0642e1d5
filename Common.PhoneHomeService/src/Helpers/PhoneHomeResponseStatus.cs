namespace Common.PhoneHomeService.Helpers
{
    /// <summary>
    /// These are various statuses that will be sent back to OBLATIX indicating
    /// an action should be taken by the instance that is phoning home
    /// </summary>
    public enum PhoneHomeResponseStatus
    {
        /// <summary>
        /// Nothing needs to be done
        /// </summary>
        No = 1,

        /// <summary>
        /// A critical upgrade is upcoming
        /// </summary>
        CriticalUpgrade = 2,

        /// <summary>
        /// A message should be sent to the server administrator
        /// </summary>
        Message = 3,

        /// <summary>
        /// The updater needs to be updated
        /// </summary>
        UpdaterUpdate = 4,

        /// <summary>
        /// The application is current; the legacy phone home's answers other than an upgrade or a message
        /// </summary>
        ApplicationOK = 5,

        /// <summary>
        /// An update is available at FileUrl
        /// </summary>
        UpdateAvailable = 6,

        /// <summary>
        /// An update at FileUrl must be installed
        /// </summary>
        UpdateRequired = 7,

        /// <summary>
        /// Nothing was found for the instance
        /// </summary>
        NothingFound = 8,

        /// <summary>
        /// The update was found and may be downloaded
        /// </summary>
        Success = 9,

        /// <summary>
        /// The update failed; Message tells the user why
        /// </summary>
        Failed = 10,

        /// <summary>
        /// A new executor is available
        /// </summary>
        NewExecutor = 11,

        /// <summary>
        /// The updater downloads and installs FileUrl when it starts
        /// </summary>
        StartupUpdate = 12,

        /// <summary>
        /// The instance should check for updates
        /// </summary>
        CheckForUpdate = 13,

        /// <summary>
        /// EzUpdate push: download the package and install it now
        /// </summary>
        DownloadAndInstallNow = 14,

        /// <summary>
        /// EzUpdate push: roll the product back
        /// </summary>
        RollbackProduct = 15,

        /// <summary>
        /// EzUpdate push: update only
        /// </summary>
        UpdateOnly = 16
    }
}
