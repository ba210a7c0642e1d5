/*
 * Session-change codes numbered from 1, so WtsSessionUnlock is 8 and WtsSessionRemoteControl is 9.
 */
namespace NORNEZA.Services.Host.Helpers
{
    public class Enums
    {
        public enum WtsMessage
        {
            WtsConsoleConnect = 0x1,
            WtsConsoleDisconnect,
            WtsRemoteConnect,
            WtsRemoteDisconnect,
            WtsSessionLogon,
            WtsSessionLogoff,
            WtsSessionLock,
            WtsSessionUnlock,
            WtsSessionRemoteControl
        }
    }
}
