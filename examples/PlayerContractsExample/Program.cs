/*
 * Example for PlayerContracts.dll: the server client (ServerConnection) creates two players on a
 * server, lists them, gets one, renames it, deletes the other and lists them again; BaseSettings
 * reads a settings file and writes it back.
 * Usage: PlayerContractsExample.exe <server address> <username> <password> <settings file> <player name> <player name>
 */
using System;
using System.IO;
using System.Linq;
using AldeVel.Models;
using AldeVel.Models.Settings;
using Valvavel.Utils.Client;

namespace Valvavel.Examples
{
    public class PlayerContractsExample
    {
        public static void Main(string[] args)
        {
            // The hub start is delayed: the client signs in at its first call.
            ServerConnection connection = new ServerConnection("example", true);
            try
            {
                connection.Start("example", args[0], args[1], args[2]);
                Player first = connection.CreateResource(new Player { Name = args[4] });
                Player second = connection.CreateResource(new Player { Name = args[5] });
                Console.WriteLine("Created: " + Describe(first) + ", " + Describe(second));
                Console.WriteLine("Listed: " + string.Join(", ", connection.GetResources<Player>().Select(Describe)));
                Player got = connection.GetResource<Player>(second.Id);
                Console.WriteLine("Got: " + Describe(got));
                got.Name = got.Name + " (renamed)";
                connection.UpdateResource(got);
                Console.WriteLine("Updated: " + Describe(connection.GetResource<Player>(got.Id)));
                Console.WriteLine("Deleted " + first.Id + ": " + connection.DeleteResource(first));
                Console.WriteLine("Listed: " + string.Join(", ", connection.GetResources<Player>().Select(Describe)));
            }
            finally
            {
                connection.Stop();
            }

            FileInfo file = new FileInfo(args[3]);
            BaseSettings settings = new BaseSettings();
            settings.FromFile(file);
            foreach (SmartSettings setting in settings.GetValues())
            {
                Console.WriteLine("Setting " + setting.Category + "/" + setting.Name + " (" + setting.Type + ") = " + setting.Value);
            }
            settings.ToFile(file);
            file.Refresh();
            Console.WriteLine("Wrote " + file.FullName + ": " + file.Length + " bytes");
        }

        private static string Describe(Player player)
        {
            return player == null ? "(none)" : player.Id + " \"" + player.Name + "\"";
        }
    }
}
