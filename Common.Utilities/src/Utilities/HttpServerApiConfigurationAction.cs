/*
 * Whether an HTTP server API setting is added or updated (0) or deleted (1).
 */
namespace Common.Utilities.Utilities
{
    internal enum HttpServerApiConfigurationAction
    {
        AddOrUpdate,
        Delete
    }
}
