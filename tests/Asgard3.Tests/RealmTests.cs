using System;
using System.Linq;
using System.Threading;
using Asgard3.Core.BattleNetClient;
using Xunit;

namespace Asgard3.Tests
{
    [Collection("server")]
    public class RealmTests
    {
        readonly ServerFixture server;

        public RealmTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A Diablo II LoD profile that logs on through a realm; realm events are recorded as
        /// "Realms a,b", "Realm message" and "Characters#n name:level:class:game,...".
        /// </summary>
        ChatClient RealmClient(string name, string savedRealm = null)
        {
            var profile = server.Profile(name, BattleNetGame.D2XP);
            profile.LoginRealm = true;
            profile.SavedRealm = savedRealm;
            var c = new ChatClient(profile);
            // Each character list is numbered from 1, so a wait matches a specific list and not an
            // earlier one with the same characters.
            int lists = 0;
            Action<string> add = line => { lock (c.Lines) c.Lines.Add(line); };
            c.Client.HandleRealmList += realms => add("Realms " + string.Join(",", realms.Select(r => r.Title)));
            c.Client.HandleRealmInformation += message => add("Realm " + message);
            c.Client.HandleRealmCharList += chars => add("Characters#" + ++lists + " "
                + string.Join(",", chars.Select(ch => ch.Name + ":" + ch.Level + ":" + ch.D2CharacterClass + ":" + ch.Game)));
            return c;
        }

        static void Until(Func<bool> condition, string what)
        {
            // Up to 200 waits of 50 ms, about 10 seconds. The condition is checked once more for
            // the assertion.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), what);
        }

        [Fact]
        public void ADiabloTwoProfileLogsOnThroughARealmAndChatsAsItsCharacter()
        {
            using (var sven = new ChatClient(server.Profile("sven")).Connect())
            using (var rhea = RealmClient("rhea"))
            {
                rhea.Client.Connect();
                // The realm list is only reported when no realm is saved. With a saved realm the
                // bot goes straight to the characters.
                rhea.WaitFor("Realms USEast,Europe");
                rhea.Client.SelectRealm("Europe");
                rhea.WaitFor("Realm Realm Login Accepted...");
                rhea.WaitFor("Characters#1 ");
                // Class 1 gives Sorceress, 4 Barbarian, 0 Amazon and 6 Assassin. Flag 0x20 makes a
                // D2XP character, 0 a D2DV one.
                rhea.Client.RealmPackets.CreateCharacter0x02(1, 0x20, "Merlin");
                rhea.WaitFor("Characters#2 Merlin:1:Sorceress:D2XP");
                rhea.Client.RealmPackets.CreateCharacter0x02(4, 0x20, "Bard");
                rhea.WaitFor("Characters#3 Merlin:1:Sorceress:D2XP,Bard:1:Barbarian:D2XP");
                rhea.Client.RealmPackets.DeleteCharacter0x0a("Bard");
                rhea.WaitFor("Realm Character Deleted.");
                rhea.WaitFor("Characters#4 Merlin:1:Sorceress:D2XP");

                rhea.Client.SelectCharacter("Merlin");
                rhea.WaitFor("Realm Merlin Login Complete.");
                rhea.WaitFor("ChannelJoined : Asgard");
                // In chat the name is character*account.
                Assert.Equal("Merlin*rhea", rhea.Client.UniqueUserName);
                Assert.Equal("Europe", rhea.Client.Settings.SavedRealm);
                // sven's user list updates asynchronously, so it is polled.
                Until(() => sven.Client.UserList.UsersInChannel.Any(u => u.User.CharacterName == "Merlin"), "sven sees Merlin*rhea");
                var merlin = sven.Client.UserList.UsersInChannel.First(u => u.User.CharacterName == "Merlin").User;
                Assert.Equal("rhea", merlin.Name);
                Assert.True(merlin.IsD2);
                Assert.Equal(1, merlin.Level);
                Assert.Equal(BattleNetD2StatsCharacterClass.Sorceress, merlin.D2CharacterClass);
                Assert.True(merlin.D2IsExpansion);

                Assert.True(rhea.Client.IsRealmConnected);
                rhea.Client.Disconnect();
                rhea.WaitFor("Socket REALM Disconnected");
                Assert.False(rhea.Client.IsRealmConnected);
            }
        }

        [Fact]
        public void RealmReconnectPicksTheNextCharacterWhenCycling()
        {
            using (var tess = RealmClient("tess", "USEast"))
            {
                tess.Client.Connect();
                tess.WaitFor("Characters#1 ");
                Assert.False(tess.Lines.Any(l => l.StartsWith("Realms ")));
                tess.Client.RealmPackets.CreateCharacter0x02(0, 0, "Ajax");
                tess.WaitFor("Characters#2 Ajax:1:Amazon:D2DV");
                tess.Client.RealmPackets.CreateCharacter0x02(6, 0x20, "Brom");
                tess.WaitFor("Characters#3 Ajax:1:Amazon:D2DV,Brom:1:Assassin:D2XP");
                tess.Client.SelectCharacter("Ajax");
                tess.WaitFor("ChannelJoined : Asgard");
                Assert.Equal("Ajax*tess", tess.Client.UniqueUserName);

                tess.Client.Settings.CycleRealmCharacters = true;
                // With cycling on, the reconnect moves to the character after Ajax in the list and
                // saves it.
                tess.Client.RealmReconnect();
                Until(() => tess.Client.UniqueUserName == "Brom*tess", "in chat as Brom*tess");
                Assert.Equal("Brom", tess.Client.Settings.SavedRealmCharacter);
            }
        }

        [Fact]
        public void AnUnavailableRealmIsReportedAndTheBotEntersChatWithoutACharacter()
        {
            using (var ugo = RealmClient("ugo", "Atlantis"))
            {
                ugo.Client.Connect();
                ugo.WaitFor("Realm Realm Unavailable.");
                ugo.WaitFor("ChannelJoined : Asgard");
                // With no realm character, the bot chats under the plain account name.
                Assert.Equal("ugo", ugo.Client.UniqueUserName);
            }
        }
    }
}
