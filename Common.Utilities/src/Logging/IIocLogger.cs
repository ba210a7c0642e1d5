/*
 * Declares a single sink that writes one text message to a log.
 */
namespace Common.Utilities.Logging
{
    internal interface IIocLogger
    {
        void WriteToLog(string message);
    }
}
