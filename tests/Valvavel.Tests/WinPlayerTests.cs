using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Valvavel.PlayerContracts.Configuration;
using Xunit;

// The programs' tests start processes that share ports and the display, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valvavel.Tests
{
    public class WinPlayerTests
    {
        [Fact]
        public void TheWindowOpensOnTheStartPageServedFromContentWithTheApiInItsHead()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                Assert.EndsWith("/content/init.html", player.WaitForPage());

                var page = player.Request("<id>/content/init.html");
                Assert.Equal(200, page.Status);
                Assert.Contains("<head><script>", page.Body);
                Assert.Contains("window.valvavel = valvavel;", page.Body);
                Assert.Equal(404, player.Request("<id>/content/none.html").Status);
                Assert.Equal(404, player.Request("<id>/api/nosuchcall", "{}").Status);
            }
        }

        [Theory]
        [InlineData("/config", "/content/config.html")]
        [InlineData("/test", "/content/test.html")]
        [InlineData("/url http://example.invalid/page /external", "/content/test_external.html?url=http://example.invalid/page")]
        [InlineData("/auto", "/content/init.html")]
        public void EachStartArgumentOpensItsPage(string arguments, string page)
        {
            using (PlayerProcess player = new PlayerProcess(arguments))
            {
                Assert.EndsWith(page, player.WaitForPage());
                // In url mode the player runs without its Guardian thread.
                Assert.Equal(!arguments.StartsWith("/url"), player.Log.Contains("starting wathguard thread"));
            }
        }

        [Fact]
        public void AutoStartOffEndsTheAutoStartAtOnce()
        {
            using (PlayerProcess player = new PlayerProcess("/auto", "{ \"AutoStart\": false, \"Settings\": {} }"))
            {
                Assert.True(player.WaitForExit());
                Assert.Equal(0, player.Process.ExitCode);
            }
        }

        [Fact]
        public void LogArgumentSetsTheBrowsersLogLevel()
        {
            using (PlayerProcess player = new PlayerProcess("/log:Verbose"))
            {
                player.WaitForPage();
                Assert.Contains("[Verbose]", File.ReadAllText(Path.Combine(player.DataFolder, "logs", "cef.log")));
            }
        }

        [Fact]
        public void ThePagesExitCallEndsThePlayer()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                player.WaitForPage();
                Assert.Equal("true", player.Request("<id>/api/exit", "{ \"password\": \"\" }").Body.Trim('\uFEFF'));
                Assert.True(player.WaitForExit());
                Assert.Equal(0, player.Process.ExitCode);
            }
        }

        [Fact]
        public void ClosingTheWindowEndsThePlayerWithItsGuardianThread()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                player.WaitForPage();
                player.CloseWindow();
                // The Guardian thread is a foreground thread: the process only ends once it has.
                Assert.True(player.WaitForExit());
                Assert.Equal(0, player.Process.ExitCode);
            }
        }

        [Fact]
        public void TheRemotingUrlIsTheDebugPortsAddress()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                player.WaitForPage();
                string version = new System.Net.WebClient().DownloadString("http://127.0.0.1:" + player.Port + "/json/version");
                string remoting = player.Request("<id>/api/getremotingurl", "{}").Body.Trim('\uFEFF');

                Assert.StartsWith("ws://127.0.0.1:" + player.Port + "/devtools/browser/", remoting);
                Assert.Contains("\"webSocketDebuggerUrl\":\"" + remoting + "\"", version);
            }
        }

        [Fact]
        public void KeysPressedInTheWindowKeepAnInactivityTriggerFromFiring()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                player.WaitForPage();
                Assert.Equal("true", player.Request("<id>/api/subscribetriggerinactivity", "{ \"triggerName\": \"idle\", \"timeout\": 2000 }").Body.Trim('\uFEFF'));
                for (int i = 0; i < 8; i++)
                {
                    using (Process xdotool = Process.Start("xdotool", "search --name \"" + PlayerConfiguration.Application_Name + "\" windowfocus --sync key a"))
                        xdotool.WaitForExit();
                    Thread.Sleep(500);
                }
                Assert.DoesNotContain("triggerCallback('idle', true)", player.Output);
                Assert.True(SpinWait.SpinUntil(() => player.Output.Contains("triggerCallback('idle', true)"), 5000));
            }
        }

        [Fact]
        public void ACrashedRendererIsReloadedThreeTimesThenLeftToTheGuardian()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                string scriptInPage = Regex.Escape("ExecuteJavaScriptAsync [" + player.WaitForPage() + "]");
                int scriptsPerLoad = Regex.Matches(player.Output, scriptInPage).Count;
                for (int crash = 1; crash <= 4; crash++)
                {
                    new WebClient().DownloadString("http://127.0.0.1:" + player.Port + "/load?chrome://crash");
                    // The start page is loaded again two seconds after a crash, up to three times in ten minutes.
                    Assert.Equal(crash < 4, SpinWait.SpinUntil(() => Regex.Matches(player.Output, scriptInPage).Count == scriptsPerLoad * (crash + 1), 4000));
                }
                Assert.Contains("status=ProcessCrashed", player.Log);
                Assert.Contains("Not reloading, leaving recovery to Guardian", player.Log);
            }
        }
    }
}
