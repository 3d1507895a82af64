using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// Friends, clans, profiles, news, message boxes and raw packets against the stand-in server.
    /// </summary>
    [Collection("server")]
    public class SocialTests
    {
        /// <summary>
        /// Shared across the tests in the "server" collection, so account names differ between
        /// tests and each test connects its own clients.
        /// </summary>
        readonly ServerFixture server;

        public SocialTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about ten seconds. The condition is tested once more for
        /// the assert, so an exception it throws, such as from a null Friend(), fails the test.
        /// </summary>
        static void Until(Func<bool> condition, string what)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        /// <summary>
        /// Null while the list has not arrived or holds no such name. ToList searches a copy of the
        /// list.
        /// </summary>
        static BattleNetFriendUser Friend(ChatClient c, string name)
        {
            return c.Client.FriendsList?.ToList().FirstOrDefault(f => f.Name == name);
        }

        static BattleNetClanUser ClanUser(ChatClient c, string name)
        {
            return c.Client.ClanList?.ToList().FirstOrDefault(u => u.Name == name);
        }

        /// <summary>
        /// Strings go in as C strings and bytes as one byte. Anything else must be a boxed int or
        /// the cast throws. Example: Buffer(5, "jack", (byte)2) holds int 5, "jack" with its
        /// terminator, then byte 2.
        /// </summary>
        static DataBuffer Buffer(params object[] fields)
        {
            var db = new DataBuffer();
            foreach (object f in fields)
            {
                if (f is string)
                    db.InsertCString((string)f);
                else if (f is byte)
                    db.InsertByte((byte)f);
                else
                    db.InsertInt32((int)f);
            }
            return db;
        }

        [Fact]
        public void AFriendAddedWithSlashFIsListedAndComesOnline()
        {
            // A first session for frank, closed at once, so that he exists and is offline when
            // gina adds him.
            using (new ChatClient(server.Profile("frank")).Connect())
            {
            }
            using (var gina = new ChatClient(server.Profile("gina")).Connect())
            using (var frank = new ChatClient(server.Profile("frank")))
            {
                var events = new List<BattleNetPacketID>();
                // The handler runs off the test thread, so events is read under the same lock
                // below.
                gina.Client.HandleBattleNetFriendEvents += (evt, o) => { lock (events) events.Add(evt); };
                // The /f command waits for the logon list, so the add shows in the list that is
                // already held.
                Until(() => gina.Client.FriendsList != null, "the friends list at logon");
                gina.Client.EnqueueMessage("/f a frank");
                gina.WaitFor("InformationEvent : Added frank to your friends list.");
                Until(() => Friend(gina, "frank") != null, "frank in the friends list");
                // Friend() is dereferenced unchecked, so the wait above for a non-null entry must
                // come first.
                Until(() => Friend(gina, "frank").Location == BattleNetFriendsLocation.OFFLINE, "frank offline");

                frank.Connect();
                Until(() => Friend(gina, "frank").Location == BattleNetFriendsLocation.CHAT, "frank online");
                Assert.Equal("STAR", Friend(gina, "frank").ProductID);
                // Until frank adds gina back, the entry's status stays OFFLINE while he is in
                // chat.
                Assert.Equal(BattleNetFriendsStatus.OFFLINE, Friend(gina, "frank").Status);
                frank.Client.EnqueueMessage("/f add gina");
                Until(() => Friend(gina, "frank").Status == BattleNetFriendsStatus.MUTUAL, "a mutual friend");
                lock (events)
                    Assert.Subset(new HashSet<BattleNetPacketID>(events), new HashSet<BattleNetPacketID> { BattleNetPacketID.SID_FRIENDSADD, BattleNetPacketID.SID_FRIENDSUPDATE });

                gina.Client.EnqueueMessage("/f r frank");
                // A count of zero holds only because frank was gina's one friend.
                Until(() => gina.Client.FriendsList.Count == 0, "frank removed");
            }
        }

        [Fact]
        public void AClanIsCreatedJoinedAndItsRankChangesAndRemovalsReachEveryMember()
        {
            using (var hugo = new ChatClient(server.Profile("hugo", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            using (var iris = new ChatClient(server.Profile("iris", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            using (var jack = new ChatClient(server.Profile("jack", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            {
                var seen = new List<string>();
                foreach (var member in new[] { hugo, iris, jack })
                {
                    var c = member.AcceptClanInvitations().Client;
                    c.HandleBattleNetClanEvents += (evt, o) =>
                    {
                        lock (seen)
                            seen.Add(c.Settings.username + " " + evt + (o.Length > 0 && o[0] is BattleNetClanUser ? " " + ((BattleNetClanUser)o[0]).Name : ""));
                        if (evt == BattleNetPacketID.SID_CLANINVITEMULTIPLE)
                            lock (seen)
                                seen.Add("result " + o[0] + " " + string.Join(",", (List<string>)o[1]));
                    };
                }

                hugo.Client.CreateClan(new BattleNetClanInviteMultiple { ClanName = "Stand Ins", ClanTag = "SI", Users = new[] { "iris", "jack" } });
                Until(() => seen.Contains("result Success "), "the clan created");
                // A list not yet received counts as false, not as zero members.
                Until(() => new[] { hugo, iris, jack }.All(m => m.Client.ClanList?.Count == 3), "three members in every clan list");
                Assert.Equal("SI", jack.Client.CurrentClan);
                Assert.Equal(BattleNetClanRank.Chieftain, ClanUser(jack, "hugo").Rank);
                Assert.Equal(BattleNetClanRank.Peon, ClanUser(jack, "iris").Rank);
                Assert.Equal(BattleNetClanStatus.ONLINE, ClanUser(jack, "iris").Status);

                // The operator plugin's raw packets and its handler in place of the client's own.
                var answers = new List<string>();
                // Each lambda captures its own id from the foreach. Only hugo and iris answer
                // through the override; jack keeps the client's own handling.
                foreach (var id in new[] { BattleNetPacketID.SID_CLANRANKCHANGE, BattleNetPacketID.SID_CLANREMOVEMEMBER })
                {
                    foreach (var c in new[] { hugo.Client, iris.Client })
                        c.OverrideBattleNetPacket(id, dr => { lock (answers) answers.Add(id + " " + dr.ReadInt32() + " " + dr.ReadByte()); });
                }
                // Each answer is logged as id, cookie, result byte. Cookie 5 marks the answer to
                // iris's request as a peon, and result 7 is expected for it.
                iris.Client.SendBnetPacket(BattleNetPacketID.SID_CLANRANKCHANGE, Buffer(5, "jack", (byte)2));
                Until(() => answers.Contains("SID_CLANRANKCHANGE 5 7"), "a peon not authorized");
                // A new cookie, 6, keeps this answer apart from the refused one.
                hugo.Client.SendBnetPacket(BattleNetPacketID.SID_CLANRANKCHANGE, Buffer(6, "iris", (byte)BattleNetClanRank.Grunt));
                Until(() => answers.Contains("SID_CLANRANKCHANGE 6 0"), "the rank change answered");
                // Only the rank-change reply is overridden, so the member notification still
                // reaches the clan handler.
                Until(() => seen.Contains("iris SID_CLANMEMBERRANKCHANGE iris"), "iris told of her new rank");
                Until(() => ClanUser(jack, "iris").Rank == BattleNetClanRank.Grunt && ClanUser(hugo, "iris").Rank == BattleNetClanRank.Grunt, "the new rank in the lists");
                Assert.Equal(BattleNetClanRank.Grunt, ClanUser(iris, "iris").Rank);

                hugo.Client.SendBnetPacket(BattleNetPacketID.SID_CLANREMOVEMEMBER, Buffer(7, "jack"));
                Until(() => answers.Contains("SID_CLANREMOVEMEMBER 7 0"), "the removal answered");
                Until(() => seen.Contains("jack SID_CLANQUITNOTIFY"), "jack told he is out");
                Until(() => ClanUser(iris, "jack") == null && ClanUser(hugo, "jack") == null, "jack gone from the lists");
                Assert.Null(jack.Client.CurrentClan);
            }
        }

        [Fact]
        public void APlayerProfileReturnsTheFieldsSetForTheAccount()
        {
            using (var kim = new ChatClient(server.Profile("kim")))
            using (var lee = new ChatClient(server.Profile("lee")))
            {
                var profiles = new List<BattleNetProfile>();
                NewsEventArgs news = null;
                var boxes = new List<string>();
                // Handlers go on before Connect, so the logon record and the news are not missed.
                kim.Client.HandleBattleNetProfile += p => { lock (profiles) profiles.Add(p); };
                lee.Client.HandleBattleNetProfile += p => { lock (profiles) profiles.Add(p); };
                kim.Client.HandleNewsEvent += (sender, e) => news = e;
                kim.Client.HandleMessageBox += (style, text, caption) => { lock (boxes) boxes.Add(caption + ": " + text); };
                kim.Connect();
                Until(() => { lock (profiles) return news != null && profiles.Any(p => p.ProfileType == BattleNetProfileRequestType.UserLogon); }, "news and the account record");
                Assert.Equal(DateTime.Now.Year, profiles.First().AccountCreated.Year);
                Assert.Equal(2, news.Entries.Count);
                // The entry with Timestamp MinValue is the one checked for the welcome text.
                Assert.StartsWith("Welcome to Battle.net", news.Entries.Single(e => e.Timestamp == DateTime.MinValue).News);

                // One account, four keys, the account name, then the four keys, then their four
                // values in the same order.
                kim.Client.SendBnetPacket(BattleNetPacketID.SID_WRITEUSERDATA, Buffer(1, 4, "kim",
                    "profile\\age", "profile\\sex", "profile\\location", "profile\\description", "31", "F", "Oslo", "Plays at night"));
                kim.Client.RequestProfile("kim", BattleNetProfileRequestType.Standard);
                Until(() => { lock (profiles) return profiles.Any(p => p.ProfileType == BattleNetProfileRequestType.Standard); }, "kim's own profile");
                lee.Connect();
                lee.Client.RequestProfile("kim", BattleNetProfileRequestType.Standard);
                Until(() => { lock (profiles) return profiles.Count(p => p.ProfileType == BattleNetProfileRequestType.Standard) == 2; }, "kim's profile seen by lee");
                var seen = profiles.Last(p => p.ProfileType == BattleNetProfileRequestType.Standard);
                Assert.Equal(new[] { "kim", "31", "F", "Oslo", "Plays at night" }, new[] { seen.Username, seen.Age, seen.Sex, seen.Location, seen.Description });
                // Another user's view is read-only; kim's own view, requested first, is not.
                Assert.True(seen.ReadOnly);
                Assert.False(profiles.First(p => p.ProfileType == BattleNetProfileRequestType.Standard).ReadOnly);

                // A plugin's handler in place of the client's own gets the answer, and gives the old one back.
                string answer = null;
                // The override returns the handler it replaced. That handler is put back below so
                // later profile replies are parsed as usual.
                ParseCallback own = lee.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_READUSERDATA, dr => answer = dr.ReadInt32() + " keys");
                Assert.NotNull(own);
                lee.Client.RequestProfile("kim", BattleNetProfileRequestType.Standard);
                // The first int of the reply must be 1 for the single account asked about.
                Until(() => answer == "1 keys", "the plugin's answer");
                lee.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_READUSERDATA, own);

                kim.Client.EnqueueMessage("/messagebox Maintenance at noon");
                Until(() => { lock (boxes) return boxes.Contains("Battle.net: Maintenance at noon"); }, "the message box");
            }
        }
    }
}
