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
        UpdaterUpdate = 4
    }
}
