using System.ServiceModel.Channels;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Addresses and binding of the phone home service and the token set site.
    /// </summary>
    internal interface IRcmPropertyHelper
    {
        string PhoneHomeServiceAddress();
        string TokenSetAddress();
        Binding PhoneHomeServiceBinding();
    }
}
