/*
 * Windows service host that runs one GuardianCore and keeps it in the static core field. OnStart
 * creates and starts the core on a new thread, and OnStop calls StopHosting before stopping the
 * core.
 */
using GuardianService.Core;
using Valvavel.PlayerContracts;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;
using System.ServiceModel;

namespace GuardianService
{
    internal class GuardianServiceHost : CmdLineService<GuardianCore>
    {
        public static GuardianCore core = null;
        private static readonly object coreLock = new object();
        private static bool stopRequested;

        public override string ServiceName
        {
            get { return Constants.ServiceName; }

        }

        protected override void OnStart(string[] args)
        {
            // OnStart returns at once while GuardianCore starts on its own thread.
            lock (coreLock)
            {
                stopRequested = false;
            }
            Thread server = new Thread(new ThreadStart(StartServer));
            server.Start();
        }
        public static void StartServer()
        {
            lock (coreLock)
            {
                if (stopRequested)
                    return;
                core = new GuardianCore();
            }
            // Start runs the core's loop until Stop, so it is called outside the lock.
            core.Start();
        }

        protected override void OnStop()
        {
            StopHosting();
            lock (coreLock)
            {
                stopRequested = true;
                if (core != null)
                    core.Stop();
            }
        }

    }
}
