/*
 * Contract with two methods that each take one ModelElkData telemetry record and return nothing.
 */
namespace CalraNix.Common.Classes
{
    public interface ITelemetryHandler
    {
        void SendTelemetryRequest(Models.Utility.ModelElkData telemetryData);
        void GenerateSendTelemetryRequest(Models.Utility.ModelElkData telemetryData);
    }
}
