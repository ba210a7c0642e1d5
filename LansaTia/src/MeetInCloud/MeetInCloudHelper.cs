using Common.Data.Security;
using Common.Utilities.Ioc;
using Common.Utilities.Settings;

namespace LansaTia.MeetInCloud
{
    /// <summary>
    /// RCM's MIT-C device id and serial number as its registration leaves them in the machine
    /// registry (SOFTWARE\TelriLin\RCM\MitCDeviceID and MitCSerialNumber; null when not
    /// registered), and the installed token set's version.
    /// </summary>
    internal class MeetInCloudHelper : IMeetInCloudHelper
    {
        private const string RcmPath = "SOFTWARE\\TelriLin\\RCM\\";
        private readonly ISettings _settings = Container.Get<ISettings>("RegistrySettings64");

        public string ReadDeviceId()
        {
            return _settings.Read(RcmPath + "MitCDeviceID", SettingScope.Machine);
        }

        public string GetRcmSerialNumber()
        {
            return _settings.Read(RcmPath + "MitCSerialNumber", SettingScope.Machine);
        }

        public string GetTokenSetVersionString()
        {
            return Container.Get<ITokenVault>().GetTokenSetVersion().ToString();
        }
    }
}
