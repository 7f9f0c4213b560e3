using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Valvavel.Tests
{
    public class GuardianProgramTests
    {
        private static readonly string Folder = PlayerProcess.ProductFolder;

        // The stand-ins for the Windows programs the Guardian runs by name, on the path as the README sets it.
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(Folder, "..", "stubs", "bin"));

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
            start.EnvironmentVariables["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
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
            Stop(StartService(url));
            LogFrom(url, "Guardian Core stopped");
        }

        /// <summary>
        /// The Guardian under mono-service, as the README runs it, once its core has started.
        /// </summary>
        private static Process StartService(string url)
        {
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            string monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            Process service = Start("mono", "\"" + monoService + "\" -l:" + lockFile + " \"Valvavel Player Guardian.exe\"", url);
            LogFrom(url, "Guardian Core started");
            return service;
        }

        private static void Stop(Process service)
        {
            Process.Start("kill", service.Id.ToString()).WaitForExit();
            Assert.True(service.WaitForExit(20000));
        }

        // A player started from the same shell as the Guardian, with its page loaded and connected to it.
        private static PlayerProcess PlayerOf(string url)
        {
            Environment.SetEnvironmentVariable(GuardianFixture.UrlVariable, url);
            PlayerProcess player = new PlayerProcess("");
            Environment.SetEnvironmentVariable(GuardianFixture.UrlVariable, null);
            player.WaitForPage();
            Assert.True(SpinWait.SpinUntil(() => player.Log.Contains("Register player "), 30000));
            return player;
        }

        // What the node server at address answers, or null while nothing answers there.
        private static string Get(string address)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    return client.DownloadString(address);
                }
                catch (WebException)
                {
                    return null;
                }
            }
        }

        [Fact]
        public void TheGuardiansNodeServerAnswersAtTheAddressPlayersGetAndIsStartedAgainWhenKilled()
        {
            string url = GuardianFixture.FreeAddress();
            Process service = StartService(url);
            DateTime started = DateTime.Now;
            try
            {
                using (PlayerProcess player = PlayerOf(url))
                {
                    string address = player.Request("<id>/api/getnodeaddress", "{}").Body;
                    Assert.Contains("Got following node address from guardian " + address, player.Log);
                    string first = Get(address);
                    Assert.StartsWith("node server stand-in", first);

                    // The Guardian's check, 30 s after the start, finds its server running and leaves it.
                    Thread.Sleep(TimeSpan.FromTicks(Math.Max(0, (started.AddSeconds(35) - DateTime.Now).Ticks)));
                    Assert.Equal(first, Get(address));

                    Process.GetProcessById(int.Parse(Regex.Match(first, @"pid (\d+)").Groups[1].Value)).Kill();
                    string again = null;
                    DateTime end = DateTime.Now.AddSeconds(40);
                    while ((again == null || again == first) && DateTime.Now < end)
                    {
                        Thread.Sleep(500);
                        again = Get("http://localhost:" + File.ReadAllLines(Path.Combine(Folder, "snapshot", ".env"))[0].Substring("WEB_PORT=".Length));
                    }
                    Assert.StartsWith("node server stand-in", again);
                    Assert.NotEqual(first, again);
                }
            }
            finally
            {
                Stop(service);
            }
        }

        [Fact]
        public void APlayersRestartComputerRunsShutdownToRestart()
        {
            string record = Path.Combine(Stubs, "shutdown.log");
            File.Delete(record);
            string url = GuardianFixture.FreeAddress();
            Process service = StartService(url);
            try
            {
                using (PlayerProcess player = PlayerOf(url))
                {
                    player.Request("<id>/api/restartcomputer", "{}");
                    LogFrom(url, "Restarting initiated");
                    Assert.Equal(new[] { "restart /r /f /t 0" }, File.ReadAllLines(record));
                }
            }
            finally
            {
                Stop(service);
                File.Delete(record);
            }
        }
    }
}
