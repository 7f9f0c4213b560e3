/*
 * Lets ProgHelper.DoWork start and stop a service from the console.
 */
namespace System.ServiceProcess
{
    interface ICmdLineStarter
    {
        void CmdStart(string[] args);

        void CmdStop();
    }
}
