using System;
using System.IO;
using System.Linq;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;
using Asgard3_CLI;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The console program's Bot, loaded as BotCore.LoadProfile does, in a scratch working folder.
    /// </summary>
    [Collection("server")]
    public class CliTests
    {
        readonly ServerFixture server;

        public CliTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ConsoleBotAnswersCommandsOnlyToUsersItsDatabaseAllows()
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "asgard3-cli-" + Guid.NewGuid().ToString("N"));
            foreach (var sub in new[] { "Profiles", "Plugins", "Databases" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            // An unknown server gets the tag " ", which the database appends to plain names.
            File.WriteAllText(Path.Combine(dir, "Databases", "clitest.xml"),
                "<DatabaseClass><Users><User><Username>cliguest </Username><AddedBy>t</AddedBy>" +
                "<TimeAdded>2024-01-01T00:00:00</TimeAdded><Flags>G</Flags></User></Users></DatabaseClass>");
            Environment.CurrentDirectory = dir;
            ConnectionFunctions.IsCLI = true;
            Functions.Instance = new Functions();
            var db = new ProfileDatabase { ConfigFile = "clitest", ConnectionSettings = server.Profile("clibot", channel: "CliRoom") };
            BotCore.LoadProfile(db);
            var bot = BotCore.FindBot(db);
            try
            {
                using (var guest = new ChatClient(server.Profile("cliguest", channel: "CliRoom")).Connect("CliRoom"))
                using (var stranger = new ChatClient(server.Profile("clistranger", channel: "CliRoom")).Connect("CliRoom"))
                {
                    bot.Con.Connect();
                    guest.WaitFor("Join clibot: RATS");
                    string answer = Functions.BotVersion + " by Jaro Venn";

                    stranger.Client.EnqueueMessage(".ver");
                    guest.Client.EnqueueMessage(".ver");
                    guest.WaitFor("Whisper clibot: " + answer);
                    Assert.DoesNotContain(stranger.Lines.ToList(), l => l.StartsWith("Whisper clibot"));

                    // Typed at the console: runs locally and answers into the channel.
                    Assert.True(bot.IsCommand("/ver"));
                    stranger.WaitFor("Talk clibot: " + answer);
                }
            }
            finally
            {
                bot.Dispose();
                ConnectionFunctions.IsCLI = false;
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }
    }
}
