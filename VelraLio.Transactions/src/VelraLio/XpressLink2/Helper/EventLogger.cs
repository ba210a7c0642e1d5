/*
 * Gives shared, lazy access to one XpressLinkLogger, created on first read of Log.
 */
namespace VelraLio.XpressLink2.Helper
{
    internal class EventLogger
    {
        private static XpressLinkLogger _log;
        public static XpressLinkLogger Log
        {
            get { return _log ?? (_log = new XpressLinkLogger()); }
        }
    }
}
