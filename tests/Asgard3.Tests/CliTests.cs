using System;
using System.Linq;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The console program's Bot, loaded as BotCore.LoadProfile does.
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
            using (var host = new ConsoleHost(server.Profile("clibot", channel: "CliRoom"), new string[0], "cliguest:G"))
            using (var guest = new ChatClient(server.Profile("cliguest", channel: "CliRoom")).Connect("CliRoom"))
            using (var stranger = new ChatClient(server.Profile("clistranger", channel: "CliRoom")).Connect("CliRoom"))
            {
                host.Bot.Con.Connect();
                guest.WaitFor("Join clibot: RATS");
                string answer = Functions.BotVersion + " by Jaro Venn";

                stranger.Client.EnqueueMessage(".ver");
                guest.Client.EnqueueMessage(".ver");
                guest.WaitFor("Whisper clibot: " + answer);
                Assert.DoesNotContain(stranger.Lines.ToList(), l => l.StartsWith("Whisper clibot"));

                // Typed at the console: runs locally and answers into the channel.
                Assert.True(host.Bot.IsCommand("/ver"));
                stranger.WaitFor("Talk clibot: " + answer);
            }
        }
    }
}
