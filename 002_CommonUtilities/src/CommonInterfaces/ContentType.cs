namespace Common.Utilities.CommonInterfaces
{
    /// <summary>
    /// None means no body format. Callers should not serialize content when it is set.
    /// </summary>
    internal enum ContentType
    {
        Xml,
        Json,
        None
    }
}
