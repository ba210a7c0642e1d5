/*
 * Windows session modes; Execute is 0 and so is the default value.
 */
namespace Common.Utilities.Utilities
{
    internal enum WindowsSessionStates
    {
        Execute,
        Install,
        Undefined
    }
}
