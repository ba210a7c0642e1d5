/*
 * Hands out one shared XpressLinkLogger, created on the first read of Log and reused by every
 * later read.
 */
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Properties;

namespace VelraLio.XpressLink2.Helper
{
    class EventLogger
    {
        private static XpressLinkLogger _log;
        public static XpressLinkLogger Log
        {
            get
            {
                return _log ?? (_log = new XpressLinkLogger());
            }
        }
    }
}
