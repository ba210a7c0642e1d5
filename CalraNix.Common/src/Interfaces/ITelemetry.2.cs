/*
 * Internal contract that sends one ModelElkData record and returns a bool.
 */
namespace CalraNix.Common.Interfaces
{
    internal interface ITelemetry
    {
        bool SendSystemTelemetry(Models.Utility.ModelElkData elkData);
    }
}
