using System.Collections.Generic;

namespace Common.Utilities.Telemetry
{
    /// <summary>
    /// A telemetry record for the logger API (ELK), sent as JSON: its free attributes are label and
    /// value pairs under additional_attributes.what.
    /// </summary>
    public class ModelElkData
    {
        public AdditionalAttributes additional_attributes { get; set; } = new AdditionalAttributes();

        public class AdditionalAttributes
        {
            public List<LogValue> what { get; set; } = new List<LogValue>();
        }

        public class LogValue
        {
            public string label { get; set; }

            public string value { get; set; }
        }
    }
}
