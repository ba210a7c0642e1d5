namespace Common.Utilities.Utilities
{
    /// <summary>
    /// AddOrUpdate is 0, so a default action adds rather than deletes.
    /// </summary>
    internal enum HttpServerApiConfigurationAction
    {
        /// <summary>
        /// Adds SSL and App ID to table if it does not already exist
        /// </summary>
        AddOrUpdate,
        /// <summary>
        /// Deletes existing Appid associated with ssl
        /// </summary>
        Delete
    }
}
