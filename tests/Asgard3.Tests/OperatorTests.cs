using System;
using System.Linq;
using System.Threading;
using Asgard3.Core.BattleNetClient;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The Operator plugin (Operator.dll) loaded into the console program, against the stand-in server.
    /// </summary>
    [Collection("server")]
    public class OperatorTests
    {
        static readonly string[] Plugin = { "Operator.dll" };
        readonly ServerFixture server;

        public OperatorTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Polls every 50 ms for up to 200 tries, about 10 s, then checks once more so that a
        /// condition met on the last try still passes.
        /// </summary>
        static void Until(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        /// <summary>Waits for a line that starts with the text and returns it.</summary>
        static string WaitStart(ChatClient c, string start)
        {
            // Reads under the lock on Lines, the same lock taken where a test clears that list.
            Func<string> find = () => { lock (c.Lines) return c.Lines.FirstOrDefault(l => l.StartsWith(start)); };
            // On timeout the message lists every line received so far.
            Until(() => find() != null, "\"" + start + "\" in:\n" + string.Join("\n", c.Lines.ToArray()));
            return find();
        }

        /// <summary>The bot connects first, so it is the channel's operator.</summary>
        ConsoleHost Bot(string name, string channel, BattleNetGame game, params string[] users)
        {
            // Users are given as "name:flags". The bot connects before any client, so it is the
            // first in the channel and waits there until it holds operator status.
            var host = new ConsoleHost(server.Profile(name, game, channel), Plugin, users);
            host.Bot.Con.Connect();
            Until(() => host.Bot.Con.CurrentChannel == channel && host.Bot.Con.IsOperator, name + " in " + channel);
            return host;
        }

        [Fact]
        public void DatabaseAndChannelCommandsAnswerOnlyUsersWithTheirFlags()
        {
            using (var host = Bot("opbot", "OpRoom", BattleNetGame.STAR, "opowner:A", "opjunior:J", "opprefix:X"))
            using (var owner = new ChatClient(server.Profile("opowner", channel: "OpRoom")).Connect("OpRoom"))
            using (var stranger = new ChatClient(server.Profile("opstranger", channel: "OpRoom")).Connect("OpRoom"))
            using (var prefix = new ChatClient(server.Profile("opprefix", channel: "OpRoom")).Connect("OpRoom"))
            using (var wild = new ChatClient(server.Profile("opwildone", channel: "OpRoom")).Connect("OpRoom"))
            {
                // The stranger has no entry in the database. Its commands are sent before the
                // owner's, and the check at the end of this block relies on them having been
                // handled by the time the owner's answers come back.
                foreach (var command in new[] { ".bancount", ".whois opowner", ".commands", ".say hi" })
                    stranger.Client.EnqueueMessage("/w opbot " + command);
                owner.Client.EnqueueMessage("/w opbot .bancount");
                owner.WaitFor("Whisper opbot: Ban Count: 0");
                owner.Client.EnqueueMessage("/w opbot .whois opjunior");
                WaitStart(owner, "Whisper opbot: opjunior  has the flags of J and was added on");
                owner.Client.EnqueueMessage("/w opbot .commands");
                WaitStart(owner, "Whisper opbot: You can do the following command(s) [");
                // "opbot: hi" would be the bot saying the stranger's ".say hi" in the channel.
                Assert.DoesNotContain(stranger.Lines.ToList(), l => l.Contains("opbot: hi") || l.StartsWith("Whisper opbot"));

                // set grants the stranger a flag; the database is saved.
                owner.Client.EnqueueMessage("/w opbot .set opstranger C");
                owner.WaitFor("Whisper opbot: User opstranger flags have been set to C");
                stranger.Client.EnqueueMessage("/w opbot .bancount");
                // With flag C the same command now gets an answer.
                stranger.WaitFor("Whisper opbot: Ban Count: 0");
                owner.Client.EnqueueMessage("/w opbot .findby C");
                // Only opstranger holds C at this point.
                owner.WaitFor("Whisper opbot: Found 1 user(s)");

                // A toggle is saved through the host into the profile.
                owner.Client.EnqueueMessage("/w opbot .banevasion");
                owner.WaitFor("Whisper opbot: Ban Evasion: True");
                Assert.Equal(true, host.Bot.Pro.PluginVariables.FindVariable("Operator", "BanEvasion").Variable);
                // Reloaded, the plugin reads it back and toggles it off.
                Assert.True(host.Bot.IsCommand("/rp"));
                // It only reads False if the reloaded plugin took True back from the profile.
                owner.Client.EnqueueMessage("/w opbot .banevasion");
                owner.WaitFor("Whisper opbot: Ban Evasion: False");

                owner.Client.EnqueueMessage("/w opbot .say hello room");
                stranger.WaitFor("Talk opbot: hello room");
                // A user without CommandExploit says a command as plain text; the console's is run.
                prefix.Client.EnqueueMessage("/w opbot .say /me waves");
                // The leading slash is dropped, so the text is said rather than run as an emote.
                stranger.WaitFor("Talk opbot: me waves");
                Assert.True(host.Bot.IsCommand("/force say /me forced"));
                stranger.WaitFor("Emote opbot: forced");

                // From the console: a kick with no name does nothing, a wildcard kicks whom it
                // matches, and an unban takes the name off the ban list.
                Assert.True(host.Bot.IsCommand("/k"));
                // opwild* matches only opwildone among the users present.
                Assert.True(host.Bot.IsCommand("/k opwild* bye"));
                owner.WaitFor("InformationEvent : opwildone was kicked out of the channel by opbot (bye).");
                Assert.True(host.Bot.IsCommand("/ban opwildone"));
                owner.WaitFor("InformationEvent : opwildone was banned by opbot.");
                Assert.True(host.Bot.IsCommand("/unban opwildone"));
                owner.WaitFor("InformationEvent : opwildone was unbanned by opbot.");
                // The owner already saw "Ban Count: 0" earlier in this test. Without clearing, the
                // wait below would match that old line and prove nothing about the unban.
                lock (owner.Lines)
                    owner.Lines.Clear();
                owner.Client.EnqueueMessage("/w opbot .bancount");
                owner.WaitFor("Whisper opbot: Ban Count: 0");

                owner.Client.EnqueueMessage("/w opbot .k opstranger bye");
                owner.WaitFor("InformationEvent : opstranger was kicked out of the channel by opbot (bye).");
                owner.Client.EnqueueMessage("/w opbot .op opowner");
                owner.WaitFor("Whisper opbot: I have given operator status to opowner.");
                // The bot designates the owner and rejoins, so the owner gets operator status only
                // after the rejoin.
                Until(() => owner.Client.IsOperator, "opowner made operator by /designate and /rejoin");
            }
        }

        [Fact]
        public void AUserBannedByCommandIsBannedAgainWhereHeMeetsTheBotWithBanEvasionOn()
        {
            using (var host = Bot("opevade", "OpEvade", BattleNetGame.STAR, "opeowner:A"))
            using (var owner = new ChatClient(server.Profile("opeowner", channel: "OpEvade")).Connect("OpEvade"))
            using (var evader = new ChatClient(server.Profile("opevader", channel: "OpEvade")).Connect("OpEvade"))
            {
                owner.Client.EnqueueMessage("/w opevade .banevasion");
                owner.WaitFor("Whisper opevade: Ban Evasion: True");
                // A ban sends the user to The Void, which shows the ban took effect.
                owner.Client.EnqueueMessage("/w opevade .ban opevader flooding");
                evader.WaitFor("ChannelJoined : The Void");
                host.Bot.Con.EnqueueMessage("/join OpElsewhere");
                // The bot must be operator in the new channel before the evader arrives, or it
                // could not ban him there.
                Until(() => host.Bot.Con.CurrentChannel == "OpElsewhere" && host.Bot.Con.IsOperator, "opevade in OpElsewhere");
                evader.Client.EnqueueMessage("/join OpElsewhere");
                evader.WaitFor("InformationEvent : opevader was banned by opevade (Evasion).");
            }
        }

        [Fact]
        public void JoiningUsersAreBannedForTheirFlagPingOrLockdown()
        {
            // opgbanned has flag B and opgfriend flag K. opgbanned, opglaggy and opgfriend are
            // created without connecting, so each joins only when the test reaches its step.
            using (var host = Bot("opguard", "OpGuard", BattleNetGame.STAR, "opgowner:A", "opgbanned:B", "opgfriend:K"))
            using (var owner = new ChatClient(server.Profile("opgowner", channel: "OpGuard")).Connect("OpGuard"))
            using (var banned = new ChatClient(server.Profile("opgbanned", channel: "OpGuard")))
            using (var laggy = new ChatClient(server.Profile("opglaggy", channel: "OpGuard")))
            using (var calm = new ChatClient(server.Profile("opgcalm", channel: "OpGuard")).Connect("OpGuard"))
            using (var chatty = new ChatClient(server.Profile("opgchatty", channel: "OpGuard")).Connect("OpGuard"))
            using (var friend = new ChatClient(server.Profile("opgfriend", channel: "OpGuard")))
            {
                banned.Client.Connect();
                owner.WaitFor("InformationEvent : opgbanned was banned by opguard (Banned).");

                // The server measures the ping as the time until the client echoes SID_PING;
                // this client holds its echo back for 400 ms.
                laggy.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_PING, dr =>
                {
                    var echo = new DataBuffer();
                    echo.InsertInt32(dr.ReadInt32());
                    Thread.Sleep(400);
                    laggy.Client.SendBnetPacket(BattleNetPacketID.SID_PING, echo);
                });
                owner.Client.EnqueueMessage("/w opguard .pingban >300");
                owner.WaitFor("Whisper opguard: Pingbans set to >300");
                owner.Client.EnqueueMessage("/w opguard .pingban");
                owner.WaitFor("Whisper opguard: Pingban: True");
                // opglaggy connects only after pingban is on, so its join is checked against the
                // limit.
                laggy.Client.Connect();
                owner.WaitFor("InformationEvent : opglaggy was banned by opguard (Pingban).");
                // opgcalm was already in the channel before pingban was turned on and is not
                // banned for its ping.
                Assert.DoesNotContain(owner.Lines.ToList(), l => l.StartsWith("InformationEvent : opgcalm was banned"));

                // Auto-moderation: a repeated line marks the user filtered.
                owner.Client.EnqueueMessage("/w opguard .automod");
                owner.WaitFor("Whisper opguard: Auto Moderation: True");
                chatty.Client.EnqueueMessage("the same line said twice over");
                chatty.Client.EnqueueMessage("the same line said twice over");
                owner.WaitFor("InformationEvent : opgchatty was banned by opguard (AutoMod).");

                // Lockdown: the timer's recheck of the channel bans the user already in it.
                owner.Client.EnqueueMessage("/w opguard .lockdown");
                owner.WaitFor("Whisper opguard: Lockdown: True");
                // opgcalm is the only user left in the channel without flags.
                owner.WaitFor("InformationEvent : opgcalm was banned by opguard (Lockdown).");
                // Lockdown is turned off before opgfriend joins, so the friend is not banned by
                // it.
                owner.Client.EnqueueMessage("/w opguard .lockdown");
                owner.WaitFor("Whisper opguard: Lockdown: False");

                // Auto-op: a K user who joins is designated and the bot rejoins.
                friend.Connect("OpGuard");
                Until(() => friend.Client.IsOperator, "opgfriend made operator");
            }
        }

        [Fact]
        public void ClanCommandsReachTheClanAndTheirAnswersComeBack()
        {
            // Clan commands need a W3XP bot.
            using (var host = Bot("opclan", "OpClans", BattleNetGame.W3XP, "opchief:A", "opbarred:Z"))
            using (var chief = new ChatClient(server.Profile("opchief", BattleNetGame.W3XP, "OpClans")).Connect("OpClans"))
            using (var mate = new ChatClient(server.Profile("opmate", BattleNetGame.W3XP, "OpClans")).Connect("OpClans"))
            using (var recruit = new ChatClient(server.Profile("oprecruit", BattleNetGame.W3XP, "OpClans")).Connect("OpClans"))
            using (var barred = new ChatClient(server.Profile("opbarred", BattleNetGame.W3XP, "OpClans")).Connect("OpClans"))
            {
                // Every invitee accepts before the clan is created. oprecruit accepts too, for the
                // later .invite.
                foreach (var c in new[] { chief, mate, recruit })
                    c.AcceptClanInvitations();
                host.Bot.Con.CreateClan(new BattleNetClanInviteMultiple { ClanName = "Op Clan", ClanTag = "OPC", Users = new[] { "opchief", "opmate" } });
                // Three members: the bot, opchief and opmate.
                Until(() => host.Bot.Con.ClanList?.Count == 3, "the clan founded");

                // opmate has no entry in the database; the check at the end expects no whisper
                // back.
                mate.Client.EnqueueMessage("/w opclan .memberinfo opchief");
                chief.Client.EnqueueMessage("/w opclan .setrank opmate grunt");
                chief.WaitFor("Whisper opclan: Requesting rank change for opmate.");
                chief.WaitFor("Whisper opclan: Clan rank change for opmate by opchief to rank Grunt, Response: Successful");
                chief.Client.EnqueueMessage("/w opclan .memberinfo opmate");
                WaitStart(chief, "Whisper opclan: opmate is in Clan OPC (Op Clan) with the rank of Grunt and joined on");
                chief.Client.EnqueueMessage("/w opclan .invite oprecruit");
                chief.WaitFor("Whisper opclan: Clan invite response: Invitation_accepted, regarding: oprecruit.");
                // A user with the banned prefix may not remove members.
                barred.Client.EnqueueMessage("/w opclan .removemember oprecruit");
                chief.Client.EnqueueMessage("/w opclan .removemember oprecruit");
                chief.WaitFor("Whisper opclan: Remove Clan Member oprecruit has Removed.");
                Assert.DoesNotContain(mate.Lines.ToList(), l => l.StartsWith("Whisper opclan"));
                Assert.DoesNotContain(barred.Lines.ToList(), l => l.StartsWith("Whisper opclan"));
            }
        }

        [Fact]
        public void SystemCommandsAnswerOnLinux()
        {
            using (var host = Bot("opsys", "OpSys", BattleNetGame.STAR, "opsysowner:A"))
            using (var owner = new ChatClient(server.Profile("opsysowner", channel: "OpSys")).Connect("OpSys"))
            {
                owner.Client.EnqueueMessage("/w opsys .uptime");
                // Only prefixes are checked, because the figures differ from run to run.
                WaitStart(owner, "Whisper opsys: Computer Uptime - up ");
                WaitStart(owner, "Whisper opsys: Bot Uptime - ");
                WaitStart(owner, "Whisper opsys: Connection Uptime -");
                owner.Client.EnqueueMessage("/w opsys .os");
                WaitStart(owner, "Whisper opsys: OS - ");
                WaitStart(owner, "Whisper opsys: CPU - ");
                WaitStart(owner, "Whisper opsys: Memory - ");
                owner.Client.EnqueueMessage("/w opsys .ping");
                WaitStart(owner, "Whisper opsys: Ping ");
            }
        }
    }
}
