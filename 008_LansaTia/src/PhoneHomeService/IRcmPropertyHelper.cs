using System.ServiceModel.Channels;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Addresses and binding of the phone home service, the token set site and the secure FTP site.
    /// </summary>
    internal interface IRcmPropertyHelper
    {
        string PhoneHomeServiceAddress();
        string TokenSetAddress();
        string SecureFtpAddress();
        string SecureFtpUsername();
        string SecureFtpPassword();
        Binding PhoneHomeServiceBinding();
    }
}
