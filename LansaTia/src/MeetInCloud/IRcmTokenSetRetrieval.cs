namespace LansaTia.MeetInCloud
{
    /// <summary>
    /// Fetches a new token set from the phone home service and merges it into Settings.xdb.
    /// </summary>
    internal interface IRcmTokenSetRetrieval
    {
        void ObtainNewTokenSetFromPhs();
    }
}
