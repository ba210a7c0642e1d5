/*
 * Default instance information holding a version and an identifier; ModelInstance creates one on
 * the first read of InstanceInformation when none is set.
 */
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using System.ComponentModel.DataAnnotations;

namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelInstanceInformation : IInstanceInformation
    {
        private string _instanceVersion;

        private string _instanceId;

        public string InstanceVersion
        {
            get
            {
                return _instanceVersion;
            }
            set
            {
                _instanceVersion = value;
            }
        }

        public string InstanceId
        {
            get
            {
                return _instanceId;
            }
            set
            {
                _instanceId = value;
            }
        }

        public ModelInstanceInformation()
        {
            // Both values start as empty strings, so a freshly created object carries no null
            // text.
            InstanceVersion = string.Empty;
            InstanceId = string.Empty;
        }
    }
}
