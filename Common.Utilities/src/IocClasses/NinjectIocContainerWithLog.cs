using Common.Utilities.Logging;

namespace Common.Utilities.IocClasses
{
    /// <summary>
    /// The container used in debug-secure mode: it resolves as NinjectIocContainer does and writes
    /// each binding and resolution to the Ioc log.
    /// </summary>
    internal class NinjectIocContainerWithLog : NinjectIocContainer
    {
        protected override void Log(string message)
        {
            IocLogger.CurrentLog?.WriteToLog($"Ioc Container - {message}");
        }
    }
}
