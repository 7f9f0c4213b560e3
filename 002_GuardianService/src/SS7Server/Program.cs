/*
 * Entry point that passes one GuardianServiceHost and the command-line arguments to
 * ProgHelper.DoWork.
 */
using System;
using System.ServiceProcess;

namespace SS7Server
{
    class Program
    {
        [MTAThread]
        static void Main(string[] args)
        {
            ProgHelper.DoWork(new ServiceBase[] { 
                    new GuardianService.GuardianServiceHost() 
                }, args);
        }
    }
}
