using System;

using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity
{
    public class EntityToModelConverters : IEntityToModelConverters
    {
        /// <summary>
        /// Copies a check-in onto a new or existing row and stamps the times. Returns null and
        /// changes nothing if either argument is null.
        /// </summary>
        public ModelPhoneHomeData ConvertModelInstanceToPhdEntity(IInstance instance, ModelPhoneHomeData phoneHomeData)
        {
            if (instance == null || phoneHomeData == null)
            {
                return null;
            }

            // Both flags stay true for a new row (Id of 0 or less), so Updated and NewRequest are
            // never set on first insert.
            var sameInstanceVersion = true;
            var sameRawData = true;

            // ID greater than 0 means that this is not a new entry in the database
            if (phoneHomeData.Id > 0)
            {
                // The comparisons must run before the assignments below overwrite the stored
                // version and RawData.
                sameInstanceVersion = instance.InstanceInformation.InstanceVersion == phoneHomeData.InstanceVersion;
                // Compares the full serialized JSON, so any field change, or a change in
                // serialization output, counts as a new request.
                sameRawData = instance.GetJsonString() == phoneHomeData.RawData;
            }

            phoneHomeData.InstanceTypeId = instance.InstanceType;
            phoneHomeData.Id1 = instance.Id1;
            phoneHomeData.Id2 = instance.Id2;
            phoneHomeData.Id3 = instance.Id3;
            phoneHomeData.Id4 = instance.Id4;
            phoneHomeData.InstanceVersion = instance.InstanceInformation.InstanceVersion;
            phoneHomeData.InstanceId = instance.InstanceInformation.InstanceId;
            phoneHomeData.RawData = instance.GetJsonString();
            // Local server time, not UTC. Updated and NewRequest below use the same clock.
            phoneHomeData.LastPhonedHome = DateTime.Now;

            // Update the 'Updated' Date/Time if the instance version is different since the last phonehome
            if (!sameInstanceVersion)
            {
                phoneHomeData.Updated = DateTime.Now;
            }

            // Update the 'NewRequest' Date/Time if the raw data is different since the last phonehome
            if (!sameRawData)
            {
                phoneHomeData.NewRequest = DateTime.Now;
            }
            return phoneHomeData;
        }

    }
}
