/*
 * Entry point that passes one GuardianServiceHost and the command-line arguments to
 * ProgHelper.DoWork, which runs it as a Windows service or from the console.
 */
using System;
using GuardianService;
using GuardianService.Core;
using Newtonsoft.Json;
using System.ServiceProcess;
using Valvavel.PlayerContracts;
using Configuration = GuardianService.Core.Configuration;
using C = Valvavel.PlayerContracts.Constants;

namespace SS7Server
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            System.ServiceProcess.ProgHelper.DoWork(
                new ServiceBase[]
                {
                    new GuardianServiceHost()
                }, 
                args);
        }
    }
}
