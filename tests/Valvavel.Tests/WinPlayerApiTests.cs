using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Valvavel.Tests
{
    /// <summary>
    /// One player, whose identifier holds capitals, with the cmd.exe stand-in on its path, the
    /// product's scripts folder, and a local server for downloads: /fast answers ten bytes at once,
    /// /slow ten bytes in three seconds.
    /// </summary>
    public class ApiPlayer : IDisposable
    {
        public static readonly string Scripts = Path.Combine(PlayerProcess.ProductFolder, "scripts");
        public readonly PlayerProcess Player;
        public readonly string Server = "http://127.0.0.1:" + GuardianFixture.FreePort() + "/";
        private readonly HttpListener listener = new HttpListener();

        public ApiPlayer()
        {
            listener.Prefixes.Add(Server);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Directory.CreateDirectory(Scripts);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(PlayerProcess.ProductFolder, "..", "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Player = new PlayerProcess("", "{ \"Settings\": { \"Identifier\": \"Api-Test-PLAYER\", \"UseHttps\": false } }");
            Player.WaitForPage();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    context.Response.ContentLength64 = 10;
                    for (int i = 0; i < 10; i++)
                    {
                        context.Response.OutputStream.WriteByte((byte)'a');
                        context.Response.OutputStream.Flush();
                        if (context.Request.Url.AbsolutePath == "/slow")
                            Thread.Sleep(300);
                    }
                    context.Response.Close();
                });
            }
        }

        /// <summary>
        /// The status the page's download callback got for a file, once it ended.
        /// </summary>
        public string DownloadEnd(string file)
        {
            var end = new Regex(@"downloadCallback\('" + file + @"', 100, '(\w+)'\)");
            for (int i = 0; i < 200 && !end.IsMatch(Player.Output); i++)
                Thread.Sleep(100);
            return end.Match(Player.Output).Groups[1].Value;
        }

        public void Dispose()
        {
            Player.Dispose();
            listener.Close();
            Directory.Delete(Scripts, true);
        }
    }

    public class WinPlayerApiTests : IClassFixture<ApiPlayer>
    {
        private readonly ApiPlayer api;
        private readonly PlayerProcess player;

        public WinPlayerApiTests(ApiPlayer api)
        {
            this.api = api;
            player = api.Player;
        }

        private string Call(string method, string json)
        {
            var answer = player.Request("<id>/api/" + method, json);
            Assert.Equal(200, answer.Status);
            return answer.Body.Trim('\uFEFF');
        }

        [Fact]
        public void AnIdentifierWithCapitalsLoadsItsStartPageFromContent()
        {
            Assert.EndsWith("Api-Test-PLAYER/content/init.html", player.WaitForPage());
            Assert.Equal(200, player.Request("<id>/content/init.html").Status);
        }

        [Fact]
        public void AnEncodedParentPathIsNotServedFromContent()
        {
            Assert.Equal(404, player.Request("<id>/content/..%2fsettings.xml").Status);
        }

        [Fact]
        public void ARequestWithOneSegmentAfterTheFirstIsNotFound()
        {
            Assert.EndsWith("Resource not found", player.Request("abc/favicon.ico?<id>/content/").Body);
        }

        [Theory]
        [InlineData("fast", 99)]
        [InlineData("not a url", 10)]
        public void ADownloadOfTheWrongSizeOrFromNoUrlFails(string source, int size)
        {
            string file = "failed-" + size + ".txt";
            Assert.Equal("true", Call("startdownloadmediafile", "{\"source\":\"" + (source == "fast" ? api.Server + source : source) + "\",\"destination\":\"" + file + "\",\"size\":" + size + "}"));
            Assert.Equal("FAILED", api.DownloadEnd(file));
            Assert.False(player.Process.HasExited);
        }

        [Fact]
        public void ADownloadThatEndsLeavesTheOthersRunning()
        {
            foreach (string file in new[] { "slow-1", "fast-1", "slow-2" })
                Call("startdownloadmediafile", "{\"source\":\"" + api.Server + file.Split('-')[0] + "\",\"destination\":\"" + file + "\",\"size\":10}");
            Assert.Equal("DONE", api.DownloadEnd("fast-1"));
            Assert.Equal("DONE", api.DownloadEnd("slow-1"));
            Assert.Equal("DONE", api.DownloadEnd("slow-2"));
        }

        [Fact]
        public void BadInputToSetVolumeAnswersFalseAndAnAlphaBackgroundIsSet()
        {
            Assert.Equal("false", Call("setvolume", "{\"level\":\"abc\"}"));
            Assert.Equal("true", Call("setscreenbackground", "{\"color\":\"#BB0080FF\"}"));
        }

        [Fact]
        public void APowerShellScriptLogsThatNoPowerShellIsHere()
        {
            File.WriteAllText(Path.Combine(ApiPlayer.Scripts, "test.ps1"), "Write-Output 1");
            Assert.Equal("true", Call("runscript", "{\"name\":\"test.ps1\",\"elevated\":false}"));
            for (int i = 0; i < 100 && !player.Log.Contains("SCRIPT: No PowerShell is here"); i++)
                Thread.Sleep(100);
            Assert.Contains("SCRIPT: No PowerShell is here", player.Log);
            Assert.False(player.Process.HasExited);
        }

        [Fact]
        public void ACmdScriptRunsItsLinesThroughCmd()
        {
            string ran = Path.Combine(player.DataFolder, "ran");
            File.WriteAllText(Path.Combine(ApiPlayer.Scripts, "test.cmd"), "@echo off\r\nrem not run\r\necho run> \"" + ran + "\"\r\necho done\r\n");
            Assert.Equal("true", Call("runscript", "{\"name\":\"test.cmd\",\"elevated\":false}"));
            for (int i = 0; i < 100 && !player.Log.Contains("Script OUTPUT: done"); i++)
                Thread.Sleep(100);
            Assert.Equal("run", File.ReadAllText(ran).Trim());
        }

        [Fact]
        public void AByteRangeOfAMediaFileGetsThoseBytes()
        {
            File.WriteAllText(Path.Combine(player.DataFolder, "media", "range.txt"), "0123456789");
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + player.Port + "/page/" + player.Identifier + "/media/range.txt");
            request.AddRange(2, 5);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
                Assert.Equal("2345", new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
        }
    }
}
