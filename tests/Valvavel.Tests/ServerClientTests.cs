using System;
using System.Linq;
using AldeVel.Models;
using Newtonsoft.Json;
using Valvavel.Utils.Client;
using Xunit;

namespace Valvavel.Tests
{
    public class ServerClientTests
    {
        [Fact]
        public void TheServerClientSignsInAndCreatesListsGetsUpdatesAndDeletesPlayers()
        {
            int port = GuardianFixture.FreePort();
            string url = "http://127.0.0.1:" + port;
            var server = new ContentServer.ContentServer(port, "admin", "secret", "players");
            var defaults = JsonConvert.DefaultSettings;
            ServerConnection connection = new ServerConnection("tests", true);
            ServerConnection refused = new ServerConnection("refused", true);
            try
            {
                connection.Start("tests", url, "admin", "secret");
                Player lobby = connection.CreateResource(new Player { Name = "Lobby" });
                Player hall = connection.CreateResource(new Player { Name = "Hall" });
                Assert.Equal(new[] { "Lobby", "Hall" }, connection.GetResources<Player>().Select(p => p.Name));

                lobby.Name = "Entrance";
                connection.UpdateResource(lobby);
                Assert.Equal("Entrance", connection.GetResource<Player>(lobby.Id).Name);

                Assert.True(connection.DeleteResource(hall));
                Assert.Null(connection.GetResource<Player>(hall.Id));
                Assert.False(connection.DeleteResource(hall));
                Assert.Equal(new[] { lobby.Id }, connection.GetResources<Player>().Select(p => p.Id));

                refused.Start("refused", url, "admin", "wrong");
                Assert.Equal("Failed to authorize client", Assert.Throws<Exception>(() => refused.GetResources<Player>()).Message);
            }
            finally
            {
                connection.Stop();
                refused.Stop();
                server.Stop();
                // The client sets Newtonsoft's process-wide defaults; the other tests run without them.
                JsonConvert.DefaultSettings = defaults;
            }
        }
    }
}
