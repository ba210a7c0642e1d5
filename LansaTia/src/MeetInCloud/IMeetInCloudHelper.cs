namespace LansaTia.MeetInCloud
{
    /// <summary>
    /// The values RCM reports about its MIT-C registration and its token set.
    /// </summary>
    internal interface IMeetInCloudHelper
    {
        string ReadDeviceId();
        string GetRcmSerialNumber();
        string GetTokenSetVersionString();
    }
}
