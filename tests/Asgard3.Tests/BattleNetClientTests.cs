using System.Collections.Generic;
using System.Linq;
using Asgard3.Core.BattleNetClient;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// One ServerFixture is made for every class marked [Collection("server")] and is disposed
    /// after the last of them finishes.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("server")]
    public class BattleNetClientTests
    {
        readonly ServerFixture server;

        public BattleNetClientTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TwoClientsLogOnAndChatInTheirHomeChannel()
        {
            // bob is created but connected later. alice is already in the channel, so bob sees her
            // through ShowUser and alice sees bob's Join.
            using (var alice = new ChatClient(server.Profile("alice")).Connect())
            using (var bob = new ChatClient(server.Profile("bob")))
            {
                Assert.True(alice.Has("Logon AccountCreated"));
                Assert.True(alice.Client.IsOperator);
                bob.Connect();
                bob.WaitFor("ShowUser alice: RATS");
                alice.WaitFor("Join bob: RATS");
                Assert.Equal("Asgard", bob.Client.CurrentChannel);
                Assert.Contains(bob.Client.UserList.UsersInChannel, u => u.User.Name == "alice");

                alice.Client.EnqueueMessage("hello there bob");
                bob.WaitFor("Talk alice: hello there bob");
                bob.Client.EnqueueMessage("/w alice are you a bot");
                alice.WaitFor("Whisper bob: are you a bot");
                bob.WaitFor("WhisperSent alice: are you a bot");

                alice.Client.Disconnect();
                // A leave line carries an empty text after the name, hence the trailing ": ".
                bob.WaitFor("Leave alice: ");
                // After the leave, bob's user list no longer holds alice.
                Assert.DoesNotContain(bob.Client.UserList.UsersInChannel, u => u.User.Name == "alice");
                Assert.False(alice.Client.IsConnected);
            }
        }

        [Fact]
        public void WarcraftThreeCreatesItsAccountAndLogsOnThroughNls()
        {
            using (var carl = new ChatClient(server.Profile("carl", BattleNetGame.W3XP)).Connect())
            {
                Assert.True(carl.Has("Logon AccountCreated"));
                Assert.Equal("carl", carl.Client.UniqueUserName);
            }
            // The second logon with the same name finds the existing account, so no AccountCreated
            // is reported.
            using (var again = new ChatClient(server.Profile("carl", BattleNetGame.W3XP)).Connect())
                Assert.False(again.Has("Logon AccountCreated"));
        }

        [Fact]
        public void AWrongVersionByteIsReportedAndDisconnects()
        {
            var profile = server.Profile("dave");
            // The server's version check is expected to reject this version byte. The client must
            // report the failure, disconnect and stop initializing.
            profile.verbyte = 0x01;
            using (var dave = new ChatClient(profile))
            {
                dave.Client.Connect();
                dave.WaitFor("Logon VersionCheckFailed");
                dave.WaitFor("Socket BNET Disconnected");
                Assert.False(dave.Client.IsInitializing);
            }
        }

        [Fact]
        public void RepeatedTalkIsFilteredAndCounted()
        {
            using (var erin = new ChatClient(server.Profile("erin", channel: "Spam")).Connect("Spam"))
            using (var fred = new ChatClient(server.Profile("fred", channel: "Spam")).Connect("Spam"))
            {
                var filtered = new List<string>();
                erin.Client.HandleUserFiltered += (sender, user) => filtered.Add(user.User.Name);
                // The first line passes the filter, so nothing is recorded yet.
                fred.Client.EnqueueMessage("buy cheap gold at our website now");
                erin.WaitFor("Talk fred: buy cheap gold at our website now");
                Assert.Empty(filtered);
                fred.Client.EnqueueMessage("buy cheap gold at our website now");
                fred.Client.EnqueueMessage("qwrtzpl");
                // qwrtzpl is sent last; seeing it means the repeated line before it has been
                // handled too.
                erin.WaitFor("Talk fred: qwrtzpl");
                // Two filter events for fred, a count of 2, and fred as the only banned user.
                Assert.Equal(new[] { "fred", "fred" }, filtered);
                Assert.Equal(2, erin.Client.MessagesFiltered);
                Assert.True(erin.Client.UserList.Find("fred").IsFiltered);
                Assert.Single(erin.Client.UserList.UsersBanned);
            }
        }

        /// <summary>
        /// Stands for a queue plugin: it holds lines until the test releases them.
        /// </summary>
        class HeldQueue : IQueue
        {
            public readonly List<string> Held = new List<string>();
            public event QueuedMessageReadyCallback MessageReady;
            public event QueuedPacketReadyCallback PacketReady;
            public void Enqueue(string message) { Held.Add(message); }
            /// <summary>
            /// Packets are never held; they go straight to PacketReady.
            /// </summary>
            public void EnqueuePacket(byte[] data) { PacketReady(data); }
            public void ClearQueue() { Held.Clear(); }
            public int QueueCount() { return Held.Count; }
            /// <summary>
            /// Raises MessageReady for each held line in the order it was queued, then empties the
            /// list.
            /// </summary>
            public void Release() { Held.ForEach(m => MessageReady(m)); Held.Clear(); }
        }

        [Fact]
        public void ChatGoesThroughTheQueueAPluginSets()
        {
            using (var gina = new ChatClient(server.Profile("gina", channel: "Queue")).Connect("Queue"))
            using (var hank = new ChatClient(server.Profile("hank", channel: "Queue")).Connect("Queue"))
            {
                var queue = new HeldQueue();
                // With a QueueSystem set, EnqueueMessage only hands the line to it; nothing is
                // sent until Release.
                gina.Client.QueueSystem = queue;
                gina.Client.EnqueueMessage("first held line");
                Assert.Equal(1, queue.QueueCount());
                queue.Release();
                hank.WaitFor("Talk gina: first held line");

                // Setting null brings back the client's own sending. The line goes out without
                // passing through HeldQueue, whose count stays 0.
                gina.Client.QueueSystem = null;
                gina.Client.EnqueueMessage("sent at once");
                hank.WaitFor("Talk gina: sent at once");
                Assert.Equal(0, queue.QueueCount());
            }
        }

        [Fact]
        public void TheOperatorBansAndTheChannelSeesIt()
        {
            using (var ivan = new ChatClient(server.Profile("ivan", channel: "Op")).Connect("Op"))
            using (var judy = new ChatClient(server.Profile("judy", channel: "Op")).Connect("Op"))
            {
                Assert.False(judy.Client.IsOperator);
                // judy is not an operator, so her ban is refused and only ivan's takes effect.
                judy.Client.EnqueueMessage("/ban ivan");
                judy.WaitFor("ErrorEvent : You are not a channel operator.");
                ivan.Client.EnqueueMessage("/ban judy spam");
                ivan.WaitFor("InformationEvent : judy was banned by ivan (spam).");
                ivan.WaitFor("Leave judy: ");
                // Once judy has left, ivan's list holds a single user.
                Assert.Single(ivan.Client.UserList.UsersInChannel);
            }
        }
    }
}
