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
                // Arguments are appended, quoted where needed, each followed by a space: {"a","b"} gives "a b
                // ".
                pProcess.StartInfo.Arguments += Quote(str) + " ";
            }

            pProcess.Start();
        }

        // Quotes an argument so that the started process receives it as a single argument.
        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            System.Text.StringBuilder sb = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }
    }
}
