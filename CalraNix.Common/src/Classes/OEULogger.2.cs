using Common.Utilities.Logging;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// Overloaded class for TelriLin Updater
    /// </summary>
    internal class OEULogger : PhoneHomeLogger
    {
    }
}
