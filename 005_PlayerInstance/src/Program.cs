/*
 * Launches WinPlayer.exe from the launcher's base directory with the received arguments, and does
 * not wait for it.
 */
namespace PlayerInstance
{
    class Program
    {
        static void Main(string[] args)
        {

            // Lets the relative file name below resolve in the install folder.
            System.Environment.CurrentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();

            pProcess.StartInfo.FileName = "WinPlayer.exe";
            pProcess.StartInfo.Arguments = "";

            foreach (string str in args)
            {
                // Arguments are appended unquoted, each followed by a space: {"a","b"} gives "a b
                // ".
                pProcess.StartInfo.Arguments += str + " ";
            }

            pProcess.Start();
        }
    }
}
