/*
 * Tracks, for each UpdateType, a scheduled load time, the time the user was last prompted and how
 * many postpones remain, and decides from these when to prompt and when to run. CaKeyFile values
 * are stored as named settings through ICaKeyFile. DeviceForms and DeviceFirmware values are
 * stored in the user-scope ISettings under a path built per type. NoUpdateAvailable reads as empty
 * and ignores writes, and any other value throws NotImplementedException. Times are saved in the
 * "G" format and read back with DateTime.TryParse; a missing, unreadable or DateTime.MinValue load
 * time means nothing is scheduled.
 */
using System;
using System.Linq;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities.Settings;

namespace Common.Data.Utilities.DeviceUpdateRequest
{
    internal class UpdateRequestUtilities : IUpdateRequestUtilities
    {
        private readonly ICaKeyFile _caKeyFile;
        private readonly ISettings _settings;

        /// <summary>
        /// Uses a real CaKeyFile, whose constructor creates the database schema if it is absent,
        /// together with the shared settings store. The second constructor accepts both
        /// dependencies, for example test doubles.
        /// </summary>
        public UpdateRequestUtilities()
        {
            _caKeyFile = new CaKeyFile();
            _settings = SettingsAccess.Settings;
        }

        public UpdateRequestUtilities(ICaKeyFile caKeyFile, ISettings settings)
        {
            _caKeyFile = caKeyFile;
            _settings = settings;
        }

        #region PublicMethods

        public void ScheduleUpdate(UpdateType updateType, DateTime scheduleDateTime)
        {
            // "G" keeps date and time to whole seconds in the current culture, so sub-second parts
            // are lost when the value is read back.
            SaveLoadTimeString(updateType, scheduleDateTime.ToString("G"));
        }

        public void UnScheduleUpdate(UpdateType updateType)
        {
            // Rather than deleting the entry, writes the MinValue string, which later reads treat
            // as no schedule, and resets the postpone count to 5.
            SaveLoadTimeString(updateType, DateTime.MinValue.ToString("G"));
            SetPostponeCount(updateType, DeviceUpdateConstants.UpdateCountDefault);
        }

        public bool ScheduledUpdateExists()
        {
            // Any stops at the first type that has a valid load time other than MinValue, in enum
            // declaration order.
            return Enum.GetValues(typeof (UpdateType)).Cast<UpdateType>().Any(ScheduledUpdateExists);
        }

        public DateTime ScheduledUpdateTime(UpdateType updateType)
        {
            DateTime updateTime;
            // A missing or unreadable string gives DateTime.MinValue, the same value
            // UnScheduleUpdate writes.
            return DateTime.TryParse(GetLoadTimeString(updateType), out updateTime) ? updateTime : DateTime.MinValue;
        }

        public UpdateType ShouldRunUpdateNow()
        {
            // Returns the first due type in enum declaration order. DefaultIfEmpty makes the
            // result NoUpdateAvailable when no type is due, so First never throws here.
            return Enum.GetValues(typeof(UpdateType)).Cast<UpdateType>().Where(ShouldRunUpdateNow).DefaultIfEmpty(UpdateType.NoUpdateAvailable).First();
        }

        public bool UserShouldBePrompted(UpdateType updateType)
        {
            var result = false;
            var promptString = GetLastPromptTimeString(updateType);
            DateTime promptTime;
            var scheduledTime = ScheduledUpdateTime(updateType);
            // With no readable last prompt, the user is always prompted.
            if (!DateTime.TryParse(promptString, out promptTime))
            {
                result = true;
            }
            else if (DateTime.Now > scheduledTime.AddMinutes(30) && scheduledTime != DateTime.MinValue)
            {
                result = true;
            }
            else if (DateTime.Now - promptTime > TimeSpan.FromHours(6))
            {
                result = true;
                if (DateTime.Now < scheduledTime)
                {
                    result = false;
                }
            }
            return result;
        }

        public int PostponeCount(UpdateType updateType)
        {
            int postponeCount;
            // A missing or non-numeric stored count falls back to the default of 5.
            return !int.TryParse(GetPostponeCountString(updateType), out postponeCount) ? DeviceUpdateConstants.UpdateCountDefault : postponeCount;
        }

        public DateTime LastPromptTime(UpdateType updateType)
        {
            DateTime lastPrompt;
            return !DateTime.TryParse(GetLastPromptTimeString(updateType), out lastPrompt) ? DateTime.MinValue : lastPrompt;
        }

        public string SettingsPathForDelayedUpdate(UpdateType updateType)
        {
            // The enum name is appended directly to the prefix, so DeviceForms gives the prefix
            // followed by "DeviceForms\".
            return DeviceUpdateConstants.SettingsPathDelayedUpdate + updateType + "\\";
        }

        #endregion

        #region Utilities

        public bool ScheduledUpdateExists(UpdateType updateType)
        {
            var result = false;
            // NoUpdateAvailable never counts as scheduled; it skips the read.
            if (updateType != UpdateType.NoUpdateAvailable)
            {
                DateTime updateDate;
                result = DateTime.TryParse(GetLoadTimeString(updateType), out updateDate);
                // The MinValue string written by UnScheduleUpdate parses successfully, so this
                // second check is what treats it as unscheduled.
                result = result && updateDate != DateTime.MinValue;
            }
            return result;
        }

        public bool ShouldRunUpdateNow(UpdateType updateType)
        {
            var result = false;
            if (updateType != UpdateType.NoUpdateAvailable)
            {
                DateTime loadTime;
                result = DateTime.TryParse(GetLoadTimeString(updateType), out loadTime);
                // An update is due once its load time is at or before now; MinValue is excluded
                // even though it is always in the past.
                result = result && loadTime <= DateTime.Now && loadTime != DateTime.MinValue;
            }
            return result;
        }

        public string GetLoadTimeString(UpdateType updateType)
        {
            string stringData;

            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        stringData = _caKeyFile.LoadSetting("CaKeyFileLoadTime");
                        break;
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        // An empty string fails TryParse, so callers see no schedule for this
                        // type.
                        stringData = string.Empty;
                        break;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        stringData = _settings.Read(SettingsPathForDelayedUpdate(updateType) + "LoadTime", SettingScope.User);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("ShouldRunUpdateNow not implemented for this update type : " + updateType);
                    }
            }
            return stringData;
        }

        public void SaveLoadTimeString(UpdateType updateType, string value)
        {
            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        _caKeyFile.SaveSetting("CaKeyFileLoadTime", value);
                        break;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        _settings.Write(SettingsPathForDelayedUpdate(updateType) + "LoadTime", value, SettingScope.User, "string");
                        break;
                    }
                // Case order does not matter in a C# switch. NoUpdateAvailable, listed after
                // default, is still matched by its own label and writes nothing.
                default:
                    {
                        throw new NotImplementedException("UnScheduleUpdate not implemented for this update type : " + updateType);
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        break;
                    }
            }
        }

        public string GetLastPromptTimeString(UpdateType updateType)
        {
            string stringData;

            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        stringData = _caKeyFile.LoadSetting("LastCaKeyFileLoadPrompt");
                        break;
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        stringData = string.Empty;
                        break;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        stringData = _settings.Read(SettingsPathForDelayedUpdate(updateType) + "LastPromptTime", SettingScope.User);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("ShouldRunUpdateNow not implemented for this update type : " + updateType);
                    }
            }
            return stringData;
        }

        public bool SetLastPromptTime(UpdateType updateType, DateTime date)
        {
            bool result;

            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        result = _caKeyFile.SaveSetting("LastCaKeyFileLoadPrompt", date.ToString("G"));
                        break;
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        // Nothing is stored for NoUpdateAvailable, and the call reports success.
                        return true;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        result = _settings.Write(SettingsPathForDelayedUpdate(updateType) + "LastPromptTime", date.ToString("G"), SettingScope.User, "string");
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("ShouldRunUpdateNow not implemented for this update type : " + updateType);
                    }
            }
            return result;
        }

        private string GetPostponeCountString(UpdateType updateType)
        {
            string stringData;

            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        stringData = _caKeyFile.LoadSetting("CaKeyFileLoadPostponeCount");
                        break;
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        stringData = string.Empty;
                        break;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        stringData = _settings.Read(SettingsPathForDelayedUpdate(updateType) + "PostponeCount", SettingScope.User);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("ShouldRunUpdateNow not implemented for this update type : " + updateType);
                    }
            }
            return stringData;
        }

        public bool SetPostponeCount(UpdateType updateType, int value)
        {
            // Negative counts are clamped, so -1 is stored as "0".
            if (value < 0)
                value = 0;

            bool result;

            switch (updateType)
            {
                case UpdateType.CaKeyFile:
                    {
                        // The count is saved as decimal text, which PostponeCount parses back with
                        // int.TryParse.
                        result = _caKeyFile.SaveSetting("CaKeyFileLoadPostponeCount", value.ToString());
                        break;
                    }
                case UpdateType.NoUpdateAvailable:
                    {
                        return true;
                    }
                case UpdateType.DeviceForms:
                case UpdateType.DeviceFirmware:
                    {
                        result = _settings.Write(SettingsPathForDelayedUpdate(updateType) + "PostponeCount", value.ToString(), SettingScope.User, "string");
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("ShouldRunUpdateNow not implemented for this update type : " + updateType);
                    }
            }
            return result;
        }
        #endregion
    }
}
