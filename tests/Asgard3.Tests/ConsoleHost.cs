using System;
using System.IO;
using System.Linq;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;
using Asgard3_CLI;

namespace Asgard3.Tests
{
    /// <summary>
    /// Loads a profile into the console program as BotCore.LoadProfile does, in a scratch working
    /// folder holding the given plugins (copied from bin/Plugins) and a user database whose users
    /// have the given flag letters ("name:flags").
    /// </summary>
    public sealed class ConsoleHost : IDisposable
    {
        readonly string old = Environment.CurrentDirectory;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "asgard3-" + Guid.NewGuid().ToString("N"));
        public readonly Bot Bot;

        public ConsoleHost(ConnectionSettings settings, string[] plugins, params string[] users)
        {
            foreach (var sub in new[] { "Profiles", "Plugins", "Databases" })
                Directory.CreateDirectory(Path.Combine(Folder, sub));
            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "Plugins");
            foreach (var plugin in plugins)
                File.Copy(Path.Combine(built, plugin), Path.Combine(Folder, "Plugins", plugin));
            // An unknown server gets the tag " ", which the database appends to plain names.
            File.WriteAllText(Path.Combine(Folder, "Databases", settings.username + ".xml"),
                "<DatabaseClass><Users>" + string.Concat(users.Select(u => u.Split(':')).Select(u =>
                    "<User><Username>" + u[0] + " </Username><AddedBy>t</AddedBy><TimeAdded>2024-01-01T00:00:00</TimeAdded><Flags>" +
                    string.Join(" ", u[1].ToCharArray()) + "</Flags></User>")) + "</Users></DatabaseClass>");
            Environment.CurrentDirectory = Folder;
            ConnectionFunctions.IsCLI = true;
            Functions.Instance = new Functions();
            var db = new ProfileDatabase { ConfigFile = settings.username, ConnectionSettings = settings };
            db.Plugins.AddRange(plugins);
            BotCore.LoadProfile(db);
            Bot = BotCore.FindBot(db);
        }

        public void Dispose()
        {
            Bot.Dispose();
            ConnectionFunctions.IsCLI = false;
            Environment.CurrentDirectory = old;
            Directory.Delete(Folder, true);
        }
    }
}
