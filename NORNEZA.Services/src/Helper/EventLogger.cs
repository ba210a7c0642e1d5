/*
 * Lazily creates a shared RcmLogger the first time Log is read, then reuses it.
 */
using Common.Utilities.Logging;
using Common.Utilities.Utilities;

namespace NORNEZA.Services.Helper
{
    class EventLogger
    {
        static RcmLogger _log;

        public static RcmLogger Log
        {
            get { return _log ?? (_log = new RcmLogger()); }
        }
    }
}
