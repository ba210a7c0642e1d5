/*
 * Instance information variant that adds an integer credential type to the version and identifier,
 * for use wherever IInstanceInformation is expected. With no constructor, InstanceVersion and
 * InstanceId start null and InstanceTypeOfCredentials starts at 0.
 */
using System.ComponentModel.DataAnnotations;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;

namespace Common.PhoneHomeService.Implementations.Models.Request.Updater
{
    public class ModelInstanceInformationUpdater : IInstanceInformation
    {
        /// <summary>
        /// No range is checked; any int value is stored as given.
        /// </summary>
        private int _instanceTypeOfCredentials;

        private string _instanceVersion;

        private string _instanceId;

        public int InstanceTypeOfCredentials
        {
            get
            {
                return _instanceTypeOfCredentials;
            }
            set
            {
                _instanceTypeOfCredentials = value;
            }
        }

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
    }
}
