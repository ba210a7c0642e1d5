/*
 * Reports whether the process runs in a Remote Desktop session and returns the current Windows
 * identity. A shared static instance is built lazily, and every constructor call replaces it, so
 * the last one constructed wins.
 */
using System.Security.Principal;
using System.Windows.Forms;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Utilities
{
    internal class SessionUtilities : ISessionUtilities
    {
        private static ISessionUtilities _utility;
        public static ISessionUtilities Utility
        {
            get { return _utility ?? (_utility = new SessionUtilities()); }
        }

        public SessionUtilities(ISessionUtilities utility)
        {
            _utility = utility;
        }

        public SessionUtilities()
        {
            _utility = this;
        }

        public bool IsTerminalServerSession()
        {
            return SystemInformation.TerminalServerSession;
        }

        public WindowsIdentity GetWindowsIdentity()
        {
            return WindowsIdentity.GetCurrent();
        }
    }
}
