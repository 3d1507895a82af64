using System;
using System.Linq;
using System.Threading;
using Asgard3.Core.BattleNetClient;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// In the shared "server" collection, so xUnit runs these tests one at a time against a single
    /// ServerFixture and never alongside other classes in that collection.
    /// </summary>
    [Collection("server")]
    public class AccountSettingsTests
    {
        readonly ServerFixture server;

        public AccountSettingsTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The server log holds every test's lines, so callers put the account name in the prefix
        /// to match only their own lines.
        /// </summary>
        bool Logged(string start)
        {
            return server.Server.GetLog().Any(line => line.StartsWith(start));
        }

        [Theory]
        [InlineData("kate", BattleNetGame.STAR)]
        [InlineData("karl", BattleNetGame.W3XP)]
        public void ThePasswordIsChangedAtLogonAndTheProfileAskedToBeSaved(string name, BattleNetGame game)
        {
            // A first logon makes sure the account exists, so the second logon exercises a
            // password change rather than an account creation.
            using (new ChatClient(server.Profile(name, game)).Connect())
            {
            }
            // A fresh profile, so the change flags apply to this logon only.
            var profile = server.Profile(name, game);
            profile.ChangePassword = true;
            profile.NewPassword = "changed";
            using (var bot = new ChatClient(profile))
            {
                int saves = 0;
                // Exactly one save request is expected: the new password and the cleared flag have
                // to reach storage once.
                bot.Client.HandleSaveEvent += client => saves++;
                bot.Connect();
                Assert.True(bot.Has("Logon PasswordChanged"));
                Assert.Equal(1, saves);
                // The client writes the new password into the profile and clears ChangePassword,
                // so the next logon does not change it again.
                Assert.Equal("changed", profile.password);
                Assert.False(profile.ChangePassword);
                Assert.True(Logged("BNCS change password " + name + ": changed"));
            }
        }

        [Fact]
        public void APasswordResetAndTheEmailReachTheServer()
        {
            var profile = server.Profile("lena");
            profile.ResetPassword = true;
            profile.email = "lena@example.com";
            using (var bot = new ChatClient(profile).Connect())
            {
                // Registering the email is the last step; waiting for it means the earlier steps
                // are already in the log.
                bot.WaitFor("Logon EmailRegistered");
                Assert.True(Logged("BNCS reset password lena lena@example.com"));
                Assert.True(Logged("BNCS set email lena lena@example.com"));
                Assert.False(profile.ResetPassword);
                // verbyte 0: the version byte came from the BNLS server.
                Assert.True(Logged("BNLS 0x10 from"));
            }
        }

        [Fact]
        public void AnIdleBotSendsItsAntiIdleMessage()
        {
            var profile = server.Profile("mona", channel: "Idle");
            profile.Idle = true;
            profile.IdleTime = 1;
            profile.IdleMessage = "still here";
            profile.LocalIP = "127.0.0.1";
            using (var bot = new ChatClient(profile).Connect("Idle"))
            using (var other = new ChatClient(server.Profile("nick", channel: "Idle")).Connect("Idle"))
            {
                // Checked before LastTalkTime is moved, so a recent talk time must not yet send
                // the anti-idle message.
                Assert.False(other.Has("Talk mona: still here"));
                // Backdating the last talk puts the bot past its IdleTime at once, so the test
                // does not wait out a real interval.
                bot.Client.LastTalkTime = DateTime.Now.AddMinutes(-2);
                other.WaitFor("Talk mona: still here");
            }
        }

        [Fact]
        public void AKickedBotWithAutoRejoinGoesBackToItsHomeChannel()
        {
            using (var op = new ChatClient(server.Profile("olga", channel: "Home")).Connect("Home"))
            {
                var profile = server.Profile("pete", channel: "Home");
                profile.AutoRejoin = true;
                using (var bot = new ChatClient(profile).Connect("Home"))
                {
                    // Lines is filled from the client's thread, so it is cleared under its lock.
                    // Clearing drops pete's first join, so the wait below matches only the rejoin.
                    lock (op.Lines)
                        op.Lines.Clear();
                    op.Client.EnqueueMessage("/kick pete");
                    // The kick lands the bot in The Void first; AutoRejoin then takes it back to
                    // Home.
                    bot.WaitFor("ChannelJoined : The Void");
                    op.WaitFor("Join pete: RATS");
                    Assert.Equal("Home", bot.Client.CurrentChannel);
                }
            }
        }

        [Fact]
        public void ABotWithAutoRejoinStaysInAChannelItJoinsByTheJoinPacket()
        {
            var profile = server.Profile("rita", channel: "Home");
            profile.AutoRejoin = true;
            using (var bot = new ChatClient(profile).Connect("Home"))
            {
                // The channel is joined by a raw SID_JOINCHANNEL (an Int32 2, then the name)
                // rather than /join. AutoRejoin must take this as the bot's own move, not as a
                // kick.
                var join = new DataBuffer();
                join.InsertInt32(2);
                join.InsertCString("Far");
                bot.Client.EnqueueBnetPacket(BattleNetPacketID.SID_JOINCHANNEL, join);
                bot.WaitFor("ChannelJoined : Far");
                // Far's user list is read after a rejoin would have been sent, so a /whoami sent
                // then is answered where the bot stays.
                Assert.True(SpinWait.SpinUntil(() => { lock (bot.Lines) return bot.Lines.SkipWhile(l => l != "ChannelJoined : Far").Any(l => l.StartsWith("ShowUser rita")); }, 10000));
                // The answer naming Far proves no rejoin to Home happened.
                bot.Client.EnqueueMessage("/whoami");
                bot.WaitFor("InformationEvent : You are rita, using Starcraft in the channel Far.");
            }
        }

        [Fact]
        public void AWardenRequestIsAnsweredThroughBnls()
        {
            var profile = server.Profile("quin");
            profile.warden = WardenType.BNLS;
            // Warden is switched on for the shared server; the finally switches it off so later
            // tests in the collection log on without it.
            server.Server.Warden = true;
            try
            {
                using (new ChatClient(profile).Connect())
                {
                    // Polls up to 100 × 50 ms = 5 s, then asserts once more so a timeout fails the
                    // test.
                    for (int i = 0; i < 100 && !Logged("BNCS warden answer from quin"); i++)
                        System.Threading.Thread.Sleep(50);
                    Assert.True(Logged("BNCS warden answer from quin"));
                }
            }
            finally
            {
                server.Server.Warden = false;
            }
        }
    }
}
