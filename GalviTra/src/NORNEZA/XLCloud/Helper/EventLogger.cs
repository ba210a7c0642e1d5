/*
 * Hands out one lazily created CloudLogger, shared through the static Log property.
 */
namespace NORNEZA.XLCloud.Helper
{
    internal class EventLogger
    {
        private static CloudLogger _log;

        public EventLogger()
        {
        }

        public static CloudLogger Log
        {
            get { return _log ?? (_log = new CloudLogger()); }
        }
    }
}
