namespace Common.Utilities.CommonInterfaces
{
    /// <summary>
    /// None means no body format. Callers should not serialize content when it is set.
    /// </summary>
    internal enum ContentType
    {
        Xml,
        Json,
        None,
        /// <summary>
        /// A form-encoded query (XpressLink2's RCM status polls, sent as GET).
        /// </summary>
        FormUrlEncoded
    }
}
