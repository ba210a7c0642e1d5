/*
 * Declares the sending of ELK telemetry data, returning a bool result.
 */
using Common.Utilities.Telemetry;

namespace CalraNix.Common.Interfaces
{
    internal interface ITelemetry
    {
        bool SendSystemTelemetry(ModelElkData elkData);
    }
}
