/*
 * Copies an incoming instance request onto a phone-home database record and sets timestamps that
 * show what changed. For an existing record (Id above zero), the stored version and raw JSON are
 * compared with the incoming ones before being overwritten. Updated is set only when the version
 * differs, and NewRequest only when the JSON differs. LastPhonedHome is refreshed on every call.
 * The same record object is returned, or null if either argument is null.
 */
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.BusinessLogic.Models;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using System;

namespace Common.PhoneHomeService.BusinessLogic.Implementations.Entity
{
    public class EntityToModelConverters : IEntityToModelConverters
    {
        public ModelPhoneHomeData ConvertModelInstanceToPhdEntity(IInstance instance, ModelPhoneHomeData phoneHomeData)
        {
            if (instance == null || phoneHomeData == null)
            {
                return null;
            }

            // Records with Id 0 or less count as unchanged, so they get neither Updated nor
            // NewRequest here.
            bool instanceVersionUnchanged = true, rawDataUnchanged = true;
            if (phoneHomeData.Id > 0)
            {
                instanceVersionUnchanged = instance.InstanceInformation.InstanceVersion == phoneHomeData.InstanceVersion;
                // Both comparisons must run before the assignments below overwrite these fields,
                // or they would always match.
                rawDataUnchanged = instance.GetJsonString() == phoneHomeData.RawData;
            }

            phoneHomeData.InstanceTypeId = instance.InstanceType;
            phoneHomeData.Id1 = instance.Id1;
            phoneHomeData.Id2 = instance.Id2;
            phoneHomeData.Id3 = instance.Id3;
            phoneHomeData.Id4 = instance.Id4;
            phoneHomeData.InstanceVersion = instance.InstanceInformation.InstanceVersion;
            phoneHomeData.InstanceId = instance.InstanceInformation.InstanceId;
            phoneHomeData.RawData = instance.GetJsonString();
            phoneHomeData.LastPhonedHome = DateTime.Now;

            if (!instanceVersionUnchanged)
            {
                phoneHomeData.Updated = DateTime.Now;
            }

            if (!rawDataUnchanged)
            {
                phoneHomeData.NewRequest = DateTime.Now;
            }

            return phoneHomeData;
        }
    }
}
