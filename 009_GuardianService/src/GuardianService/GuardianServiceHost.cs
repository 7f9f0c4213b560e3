/*
 * Windows service wrapper whose start creates a GuardianCore on a separate thread, kept in the
 * static core field, and whose stop ends hosting before stopping that core.
 */
using GuardianService.Core;
using Valvavel.PlayerContracts.Configuration;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using C = Valvavel.PlayerContracts.Constants;

namespace GuardianService
{
    class GuardianServiceHost : CmdLineService<GuardianCore>
    {
        public static GuardianCore core;

        public override string ServiceName
        {
            get { return C.ServiceName; }
        }

        /// <summary>
        /// Starting the core on a new thread lets OnStart return without waiting for
        /// GuardianCore.Start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Thread serverThread = new Thread(StartServer);
            serverThread.Start();
        }




        public static void  StartServer()
        {
            core = new GuardianCore();
            core.Start();
        }

        protected override void OnStop()
        {
            base.StopHosting();
            if (core != null)
                core.Stop();
        }

    }
}
