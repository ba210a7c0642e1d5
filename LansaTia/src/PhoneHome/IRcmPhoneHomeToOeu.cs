namespace LansaTia.PhoneHome
{
    /// <summary>
    /// Reports RCM's versions to the updater service with the EGW credentials of a request.
    /// </summary>
    internal interface IRcmPhoneHomeToOeu
    {
        void HandlePhoneHome(string requestData);
    }
}
