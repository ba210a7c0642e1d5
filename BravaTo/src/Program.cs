namespace BravaTo
{
    using System.ServiceProcess;


    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            // Bindings load before the service object is built; the constructor loads them again.
            DependencyGraph.Load();
            ServiceBase.Run(
                new BravaTo());
        }
    }
}
