using System;
using System.IO;
using Common.Data.Virtualization;

namespace Common.Data.Utilities.DeviceUpdateRequest
{
    /// <summary>
    /// Defines What Update Types are supported, Device Forms, Device Fimware and CA Key File
    /// </summary>
    internal enum UpdateType
    {
        /// <summary>
        /// -1 is the "nothing to do" result of ShouldRunUpdateNow; 0 is unused, so a default
        /// UpdateType value is not a valid update type.
        /// </summary>
        NoUpdateAvailable = -1,
        /// <summary>
        /// These numeric values may be stored or compared as numbers, so keep them fixed when
        /// adding types.
        /// </summary>
        CaKeyFile = 1,
        /// <summary>
        /// Forms and firmware share this contract with the key file, but user prompting and
        /// postponing apply to the key file only.
        /// </summary>
        DeviceForms = 2,
        DeviceFirmware = 3,
    }

    /// <summary>
    /// Defines the contract between DU and Other Modules of the Framework.
    /// </summary>
    internal interface IUpdateRequestUtilities
    {
        /// <summary>
        /// Schedules a DU Job for a later time.
        /// </summary>
        /// <param name="updateType">Update Type to be scheduled</param>
        /// <param name="scheduleDateTime">Date and Time at which this update has to be run</param>
        void ScheduleUpdate(UpdateType updateType, DateTime scheduleDateTime);

        /// <summary>
        /// Unschedules a scheduled update type
        /// </summary>
        /// <param name="updateType">Update Type to be scheduled</param>
        void UnScheduleUpdate(UpdateType updateType);

        /// <summary>
        /// Tests whether any update is scheduled or not
        /// </summary>
        bool ScheduledUpdateExists();

        /// <summary>
        /// Checks If a Scheduled DU exists
        /// </summary>
        /// <param name="updateType">Update Type</param>
        /// <returns>Boolean indicated whether a DU request exists or not.</returns>
        bool ScheduledUpdateExists(UpdateType updateType);


        /// <summary>
        /// Returns the Date and Time at which the update was scheduled to run
        /// </summary>
        /// <param name="updateType">Update Type</param>
        /// <returns>The time at which the update should be run</returns>
        DateTime ScheduledUpdateTime(UpdateType updateType);

        /// <summary>
        /// Tests whether Msr Lite Should be Run during this initialization cycle
        /// </summary>
        /// <returns>An UpdateType Indicating what Update should run now or UpdateType.NoUpdateAvailable</returns>
        UpdateType ShouldRunUpdateNow();


        /// <summary>
        /// Checks whether user should be prompted or not for an Update (KeyFileUpdate Only)
        /// </summary>
        bool UserShouldBePrompted(UpdateType updateType);

        /// <summary>
        /// How many times the user has been prompted.
        /// </summary>
        /// <param name="updateType">The Update for which this number is needed</param>
        /// <returns>Count</returns>
        int PostponeCount(UpdateType updateType);

        /// <summary>
        /// Sets the Postpone count for a given update type.
        /// </summary>
        /// <returns>Boolean</returns>
        bool SetPostponeCount(UpdateType updateType, int value);

        /// <summary>
        /// Gets the last prompt time for an update type.
        /// </summary>
        /// <param name="updateType">Update Time</param>
        /// <returns>Date Time</returns>
        DateTime LastPromptTime(UpdateType updateType);

        /// <summary>
        /// Sets the Last Prompt Time for an update type
        /// </summary>
        /// <param name="updateType">Update Type</param>
        /// <param name="date">Date to Be Set</param>
        /// <returns>Boolean</returns>
        bool SetLastPromptTime(UpdateType updateType, DateTime date);

        /// <summary>
        /// Gives the Settings Path In MWLite database to determine the value on update process next time
        /// </summary>
        /// <param name="updateType">Type of Update for which the path has to be determined</param>
        /// <returns>String</returns>
        string SettingsPathForDelayedUpdate(UpdateType updateType);
    }
}
