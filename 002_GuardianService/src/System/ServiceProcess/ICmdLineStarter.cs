/*
 * Lets ProgHelper start and stop a service object from the console.
 */
namespace System.ServiceProcess
{
    internal interface ICmdLineStarter
    {
        void CmdStart(string[] args);
        void CmdStop();
    }
}
