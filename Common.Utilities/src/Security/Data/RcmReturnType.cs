/*
 * Response format choice, JSON at 0 or XML at 1, so JSON is the default.
 */
namespace Common.Utilities.Security.Data
{
    public enum RcmReturnType
    {
        Json,
        Xml
    }
}
