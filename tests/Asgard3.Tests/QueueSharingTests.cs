using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The AsgardQueueSharingSystem plugin loaded into console bots: its credit queue, shared between bots through the stand-in
    /// queue server.
    /// </summary>
    [Collection("server")]
    public class QueueSharingTests
    {
        static readonly string[] Plugin = { "AsgardQueueSharingSystem.dll" };
        readonly ServerFixture server;

        public QueueSharingTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>Waits for a bot to say the text in the channel and returns which bot said it.</summary>
        static string Said(ChatClient watcher, string text, int seconds = 15)
        {
            // seconds * 20 checks 50 ms apart, e.g. 15 seconds gives 300 checks.
            for (int i = 0; i < seconds * 20; i++, Thread.Sleep(50))
                lock (watcher.Lines)
                {
                    string line = watcher.Lines.FirstOrDefault(l => l.StartsWith("Talk ") && l.EndsWith(": " + text));
                    if (line != null)
                        return line.Substring(5, line.IndexOf(':') - 5);
                }
            lock (watcher.Lines)
                throw new Xunit.Sdk.XunitException("No bot said \"" + text + "\" in:\n" + string.Join("\n", watcher.Lines));
        }

        static void Logged(QueueServer.Server queue, string start, int count)
        {
            // Up to 200 waits of 50 ms, about 10 seconds, before the count is asserted.
            for (int i = 0; i < 200 && queue.GetLog().Count(l => l.StartsWith(start)) < count; i++)
                Thread.Sleep(50);
            Assert.True(queue.GetLog().Count(l => l.StartsWith(start)) >= count, string.Join("\n", queue.GetLog()));
        }

        [Fact]
        public void TwoBotsSayTheMastersLinesInTurnThroughTheQueueServer()
        {
            var queue = new QueueServer.Server(0) { WriteToConsole = false };
            queue.Start();
            try
            {
                using (var watcher = new ChatClient(server.Profile("qwatch", channel: "QueueRoom")).Connect("QueueRoom"))
                // The second host changes the current folder again; disposed first, it restores the first's.
                using (var one = new ConsoleHost(server.Profile("qbot1", channel: "QueueRoom"), Plugin))
                using (var two = new ConsoleHost(server.Profile("qbot2", channel: "QueueRoom"), Plugin))
                {
                    one.Bot.Con.Connect();
                    watcher.WaitFor("Join qbot1: RATS");
                    // Connected only after the first bot has joined, so the two joins arrive in a
                    // known order.
                    two.Bot.Con.Connect();
                    watcher.WaitFor("Join qbot2: RATS");

                    // A link that drops inside a packet leaves nothing behind for the next link.
                    var broken = new TcpListener(IPAddress.Loopback, 0);
                    broken.Start();
                    string brokenAddress = "127.0.0.1:" + ((IPEndPoint)broken.LocalEndpoint).Port;
                    Assert.True(one.Bot.IsCommand("/qc " + brokenAddress + " sharepw"));
                    using (Socket link = broken.AcceptSocket())
                    {
                        // Reads what the bot sends first, answers with two bytes and closes the
                        // link.
                        link.Receive(new byte[512]);
                        link.Send(new byte[] { 0xFF, 0x03 });
                    }
                    broken.Stop();
                    Said(watcher, "Disconnected from queue server: " + brokenAddress);

                    string address = "127.0.0.1:" + queue.Port;
                    Assert.True(one.Bot.IsCommand("/qc " + address + " sharepw"));
                    Assert.True(two.Bot.IsCommand("/qc " + address + " sharepw"));
                    // Both logins must reach the queue server before a master is chosen.
                    Logged(queue, "LOGIN", 2);
                    Assert.True(one.Bot.IsCommand("/qm"));
                    Said(watcher, "This bot is now the queue master.");

                    // A burst from the master: each line said once, by the bots in turn.
                    for (int i = 1; i <= 4; i++)
                        one.Bot.Con.EnqueueMessage("shared line " + i);
                    // Waits for the lines in order. Adjacent speakers must differ, so the bots
                    // take turns.
                    string[] speakers = Enumerable.Range(1, 4).Select(i => Said(watcher, "shared line " + i)).ToArray();
                    for (int i = 1; i < 4; i++)
                        Assert.NotEqual(speakers[i - 1], speakers[i]);
                    lock (watcher.Lines)
                        Assert.Equal(4, watcher.Lines.Count(l => l.Contains(": shared line ")));

                    Assert.True(one.Bot.IsCommand("/qs"));
                    Said(watcher, "Connected to server: " + address + ", Master Status: True");

                    // The clear reaches both bots: lines dealt to either are dropped, none is said later.
                    for (int i = 1; i <= 8; i++)
                        one.Bot.Con.EnqueueMessage("burst " + i);
                    Assert.True(one.Bot.IsCommand("/cq"));
                    Said(watcher, "Queue Cleared!");
                    Logged(queue, "CLEARQUEUE", 1);
                    int burst;
                    lock (watcher.Lines)
                        burst = watcher.Lines.Count(l => l.Contains(": burst "));
                    // Five quiet seconds; any cleared line still said would raise the count.
                    Thread.Sleep(5000);
                    lock (watcher.Lines)
                        Assert.Equal(burst, watcher.Lines.Count(l => l.Contains(": burst ")));
                    // At most two cleared lines may already be said before the clear takes effect.
                    Assert.True(burst <= 2, "said " + burst + " of the cleared burst");

                    Assert.True(one.Bot.IsCommand("/qd"));
                    Assert.True(two.Bot.IsCommand("/qd"));
                    Logged(queue, "CLOSE", 2);
                    Assert.True(two.Bot.IsCommand("/qs"));
                    // Only qbot2 answers, so the status comes from the bot that was asked.
                    Assert.Equal("qbot2", Said(watcher, "No active connection."));

                    // Unloading the plugin closes its link.
                    Assert.True(two.Bot.IsCommand("/qc " + address + " sharepw"));
                    Logged(queue, "LOGIN", 3);
                    // The plugin is unloaded while the link is open, so the CLOSE can only come
                    // from the unload.
                    two.Bot.Plugins.Single().Unload();
                    Logged(queue, "CLOSE", 3);
                }
            }
            finally
            {
                queue.Stop();
            }
        }

        [Fact]
        public void WithoutTheQueueServerTheBotPacesItsOwnChat()
        {
            // A released port with no listener, so the connection is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using (var watcher = new ChatClient(server.Profile("qsolowatch", channel: "SoloRoom")).Connect("SoloRoom"))
            using (var bot = new ConsoleHost(server.Profile("qsolo", channel: "SoloRoom"), Plugin))
            {
                bot.Bot.Con.Connect();
                watcher.WaitFor("Join qsolo: RATS");
                Assert.True(bot.Bot.IsCommand("/qc 127.0.0.1:" + port + " sharepw"));
                Assert.Equal("qsolo", Said(watcher, "Queue server error: Connection refused"));

                var clock = Stopwatch.StartNew();
                bot.Bot.Con.EnqueueMessage("paced 1");
                bot.Bot.Con.EnqueueMessage("paced 2");
                Said(watcher, "paced 1");
                TimeSpan first = clock.Elapsed;
                Said(watcher, "paced 2");
                // With no queue server the first line goes out at once, but the second is held
                // back by the bot's own pacing.
                Assert.True(first < TimeSpan.FromSeconds(1), "first line after " + first);
                Assert.True(clock.Elapsed - first > TimeSpan.FromSeconds(1.5), "second line " + (clock.Elapsed - first) + " after the first");
            }
        }
    }
}
