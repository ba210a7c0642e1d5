/*
 * Build release stage; Alpha is 0 and so is the default value.
 */
namespace Common.Utilities.Settings
{
    internal enum BuildFlags
    {
        Alpha = 0,
        GeneralRelease = 1
    }
}
