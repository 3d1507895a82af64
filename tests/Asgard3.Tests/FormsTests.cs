using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.XML;
using Asgard3.Forms;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The windows Asgard3.exe opens from its menus and from the bot's events, used as a user does, against
    /// the stand-in server.
    /// </summary>
    [Collection("server")]
    public class FormsTests : MainWindowTests
    {
        public FormsTests(ServerFixture fixture) : base(fixture, "forms")
        {
        }

        /// <summary>
        /// Saves a profile and starts the main window, which loads it when autoLoad is set.
        /// </summary>
        private Bot Start(string name, ConnectionSettings settings, bool autoLoad = true)
        {
            // The profile must be on disk before MainForm is made, because the window loads
            // profiles when it starts.
            Functions.SaveProfile(new ProfileDatabase
            {
                ConfigFile = name,
                ConnectionSettings = settings,
                BotSettings = new BotSettings {AutoLoad = autoLoad, AutoConnect = true, GUI = true, Trigger = "."}
            });
            _form = new MainForm(new[] {"/noupdates"});
            _form.Show();
            if (!autoLoad) return null;
            // A green tab means logged on; the bot is in chat once it is in its channel.
            Pump(() => BotCore.Bots.Count == 1 && BotCore.Bots[0].Con.IsConnected && BotCore.Bots[0].MyTabPage.ImageIndex == (int)TabColors.Green
                && BotCore.Bots[0].Con.CurrentChannel != null, "the bot connects and enters its channel");
            return BotCore.Bots[0];
        }

        /// <summary>
        /// Takes the last open form of type T that matches `which`, so a newly opened window wins
        /// over an older one still listed.
        /// </summary>
        private static T Opened<T>(Func<T, bool> which = null) where T : Form
        {
            T form = null;
            Pump(() => (form = Application.OpenForms.OfType<T>().LastOrDefault(f => which == null || which(f))) != null, typeof(T).Name + " opens");
            return form;
        }

        private static void Click(Form form, string button)
        {
            // Single throws when no button, or more than one, carries the text.
            form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        /// <summary>
        /// Menu items are private MainForm fields reached by their field names, so renaming a field
        /// breaks these tests.
        /// </summary>
        private void Menu(string item)
        {
            ((ToolStripMenuItem)typeof(MainForm).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).PerformClick();
        }

        [Fact]
        public void LoadProfilesLoadsAnUnloadedProfileAndUnloadsIt()
        {
            Start("formload", _fixture.Profile("formload"), false);
            Assert.Empty(BotCore.Bots);
            Menu("toolStripMenuItem12");
            var form = Opened<LoadProfileForm>();
            var list = form.Controls.OfType<CheckedListBox>().Single();
            Assert.Equal(new[] {"formload"}, list.Items.Cast<string>());
            list.SetItemChecked(0, true);
            Click(form, "Apply");
            Pump(() => BotCore.Bots.Count == 1 && BotCore.Bots[0].Con.IsConnected, "the profile loads as a bot and connects");
            Assert.Contains(BotCore.Bots[0].MyTabPage, _form.Tab.TabPages.Cast<TabPage>());

            Menu("toolStripMenuItem12");
            // Takes only a form that is not disposed, never the window already applied.
            form = Opened<LoadProfileForm>(f => !f.IsDisposed);
            list = form.Controls.OfType<CheckedListBox>().Single();
            Assert.True(list.GetItemChecked(0));
            list.SetItemChecked(0, false);
            Click(form, "Apply");
            // Unchecking and applying unloads the bot at once; no wait is needed.
            Assert.Empty(BotCore.Bots);
            Assert.False(Functions.Profiles[0].IsLoaded);

            // With both fixed tabs hidden and no bot loaded no tab is selected; the tab change and
            // the status bar's tick pass over it.
            Menu("toggleConsoleTabToolStripMenuItem");
            Menu("toggleUpdatesTabToolStripMenuItem");
            Assert.Null(_form.Tab.SelectedTab);
            // Called through reflection with a null sender, as the timer would call it.
            typeof(MainForm).GetMethod("StatusBarTimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] {null, EventArgs.Empty});
            _form.UpdateProfiles(); // as a bot's tab colour changes or a bot unloads
        }

        [Fact]
        public void GlobalSettingsAreSavedForTheNextStart()
        {
            Start("formglobal", _fixture.Profile("formglobal"), false);
            Menu("toolStripMenuItem18");
            var form = Opened<GlobalSettingsForm>();
            // The blank " " line is expected to be dropped from the saved list.
            form.Controls.OfType<TextBox>().Single().Lines = new[] {"spambot", " ", "flooder"};
            form.Controls.OfType<CheckBox>().Single(c => c.Text == "Minimize to tray").Checked = false;
            Click(form, "Save");
            Assert.True(form.IsDisposed);

            // Reloaded from disk, so the asserts check what was saved, not what is in memory.
            Functions.LoadGlobalConfig();
            Assert.Equal(new[] {"spambot", "flooder"}, Functions.GlobalConfig.BanFilters);
            Assert.False(Functions.GlobalConfig.MinimizeToTray);
        }

        [Fact]
        public void TheRealmWindowsLogTheBotOnAsANewCharacter()
        {
            var settings = _fixture.Profile("formrealm", BattleNetGame.D2XP);
            settings.LoginRealm = true;
            Functions.SaveProfile(new ProfileDatabase {ConfigFile = "formrealm", ConnectionSettings = settings, BotSettings = new BotSettings {AutoLoad = true, AutoConnect = true, GUI = true}});
            _form = new MainForm(new[] {"/noupdates"});
            _form.Show();

            // The same form type shows realms and then characters; Realms being set picks the
            // realm stage.
            var realms = Opened<RealmForm>(f => f.Realms != null);
            var list = realms.Controls.OfType<ListBox>().Single();
            // An entry has more text after its name, so only the first word is compared.
            Assert.Equal(new[] {"USEast", "Europe"}, list.Items.Cast<string>().Select(s => s.Split(' ')[0]));
            // Index 1 is Europe, which the test expects as SavedRealm at the end.
            list.SelectedIndex = 1;
            Click(realms, "Log On");

            var characters = Opened<RealmForm>(f => f.Characters != null);
            // A new account on this realm has no characters yet.
            Assert.Empty(characters.Characters);
            characters.Controls.OfType<TextBox>().Single().Text = "Fenris";
            characters.Controls.OfType<ComboBox>().Single().SelectedItem = "Druid";
            Click(characters, "Create");

            // The list reappears with the one created character.
            characters = Opened<RealmForm>(f => f.Characters != null && f.Characters.Count == 1);
            Assert.Equal(BattleNetD2StatsCharacterClass.Druid, characters.Characters[0].D2CharacterClass);
            Assert.Equal(BattleNetGame.D2XP, characters.Characters[0].Game);
            characters.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
            Click(characters, "Log On");
            Bot bot = BotCore.Bots.Single();
            // Once in chat, the unique name reads character*account.
            Pump(() => bot.Con.UniqueUserName == "Fenris*formrealm", "in chat as Fenris*formrealm");
            Assert.Equal("Europe", bot.Pro.ConnectionSettings.SavedRealm);
            Assert.Equal("Fenris", bot.Pro.ConnectionSettings.SavedRealmCharacter);
        }

        [Fact]
        public void AnAcceptedClanInvitationMakesTheBotAMember()
        {
            Bot bot = Start("formclan", _fixture.Profile("formclan", BattleNetGame.W3XP, "Clans"));
            using (var olaf = new ChatClient(_fixture.Profile("olaf", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            using (var pia = new ChatClient(_fixture.Profile("pia", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            using (var quin = new ChatClient(_fixture.Profile("quin", BattleNetGame.W3XP, "Clans")).Connect("Clans"))
            {
                // Both invitees accept before the clan is created, so founding it can succeed.
                pia.AcceptClanInvitations();
                quin.AcceptClanInvitations();
                olaf.Client.CreateClan(new BattleNetClanInviteMultiple {ClanName = "Form Testers", ClanTag = "FT", Users = new[] {"pia", "quin"}});
                Pump(() => olaf.Client.CurrentClan == "FT", "the clan is founded");

                // A raw SID_CLANINVITATION: an Int32 9, then the invited name.
                var invite = new DataBuffer();
                invite.InsertInt32(9);
                invite.InsertCString("formclan");
                olaf.Client.SendBnetPacket(BattleNetPacketID.SID_CLANINVITATION, invite);
                var form = Opened<AcceptClanInviteForm>();
                Assert.Equal("olaf invites you to join the clan Form Testers [FT].", form.Controls.OfType<Label>().Single().Text);
                Click(form, "Accept");
                Pump(() => bot.Con.CurrentClan == "FT", "the bot is in the clan");
                // ClanList is null until it is loaded, hence ?. and == true.
                Pump(() => olaf.Client.ClanList?.Any(u => u.Name == "formclan") == true, "the bot is in the clan's member list");
            }
        }

        [Fact]
        public void TheBotsOwnProfileIsShownAndSavedAndTheDebugWindowLogsThePackets()
        {
            Bot bot = Start("formprof", _fixture.Profile("formprof"));
            // The debug window is opened before the save, so its log catches the packets sent.
            bot.MyMenus.DropDownItems["DebugWindow"].PerformClick();
            var log = Opened<DebugForm>().Controls.OfType<RichTextBox>().Single();

            Assert.True(bot.IsCommand("/profile formprof"));
            var form = Opened<BattlenetProfileForm>();
            var fields = form.Controls.OfType<TextBox>().ToArray();
            // The bot's own profile opens with editable fields.
            Assert.All(fields, f => Assert.False(f.ReadOnly));
            // Fields are picked by position, so this depends on the form's control order.
            fields[2].Text = "Bergen";
            Click(form, "Save");
            Pump(() => log.Text.Contains("Sending BNET 0x27"), "the debug window shows the write going out");
            Pump(() => log.Text.Contains("Receiving BNET 0x26"), "and the read's answer coming in");

            bot.IsCommand("/profile formprof");
            form = Opened<BattlenetProfileForm>(f => !f.IsDisposed);
            Assert.Equal("Bergen", form.Controls.OfType<TextBox>().ToArray()[2].Text);
        }
    }
}
