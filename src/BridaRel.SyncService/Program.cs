using System.ServiceProcess;

namespace BridaRel.SyncService
{
    static class Program
    {
        /// <summary>
        /// The main entry point of the service host.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new ServiceSync() });
        }
    }
}
