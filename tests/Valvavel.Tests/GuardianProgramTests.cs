using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Valvavel.Tests
{
    public class GuardianProgramTests
    {
        private static readonly string Folder = PlayerProcess.ProductFolder;

        private static readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        private static Process Start(string program, string arguments, string url)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables[GuardianFixture.UrlVariable] = url;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The console mode reads its Escape key from a terminal.
            start.EnvironmentVariables["TERM"] = "xterm";
            Process process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>
        /// The Guardian's log from the line that says it opened its host at url on, once it holds
        /// text.
        /// </summary>
        private static string LogFrom(string url, string text)
        {
            string marker = "Host opened at " + url;
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                string file = Path.Combine(Folder, "Log.txt");
                if (File.Exists(file))
                {
                    using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string log = reader.ReadToEnd();
                        if (log.Contains(marker) && log.Substring(log.IndexOf(marker)).Contains(text))
                            return log.Substring(log.IndexOf(marker));
                    }
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException(marker + " ... " + text);
        }

        [Fact]
        public void TheGuardianRunsInConsoleModeUntilEscapeAndUnderMonoService()
        {
            File.Delete(Path.Combine(Folder, "log.config"));

            string url = GuardianFixture.FreeAddress();
            Process console = Start("script", "-qfec \"mono 'Valvavel Player Guardian.exe' /c\" /dev/null", url);
            LogFrom(url, "Guardian Core started");
            Assert.DoesNotContain("[LOG_DIR]", File.ReadAllText(Path.Combine(Folder, "log.config")));
            // The key is read once the console has asked for it and set up its terminal.
            while (!output.ToString().Contains("Click on Esc to stop guardian"))
                Thread.Sleep(100);
            Thread.Sleep(2000);
            console.StandardInput.BaseStream.Write(new byte[] { 27 }, 0, 1);
            console.StandardInput.BaseStream.Flush();
            Assert.True(console.WaitForExit(20000));
            LogFrom(url, "Guardian Core stopped");

            url = GuardianFixture.FreeAddress();
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            string monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            Process service = Start("mono", "\"" + monoService + "\" -l:" + lockFile + " \"Valvavel Player Guardian.exe\"", url);
            LogFrom(url, "Guardian Core started");
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            Assert.True(service.WaitForExit(20000));
            LogFrom(url, "Guardian Core stopped");
        }
    }
}
