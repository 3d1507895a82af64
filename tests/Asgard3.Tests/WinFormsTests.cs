using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.XML;
using Asgard3.Core.Plugin;
using Asgard3.Forms;
using Asgard3.UserControls;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// Starts Asgard3.exe's main window in a scratch folder holding the icon file, and closes it and every
    /// window it opened again. Needs a display (xvfb-run).
    /// </summary>
    public abstract class MainWindowTests : IDisposable
    {
        protected readonly ServerFixture _fixture;
        /// <summary>
        /// Taken before the constructor moves into the scratch folder, so Dispose can move back.
        /// </summary>
        private readonly string _oldDir = Environment.CurrentDirectory;
        protected MainForm _form;

        protected MainWindowTests(ServerFixture fixture, string name)
        {
            _fixture = fixture;
            // The GUID gives every test a fresh folder, so profiles and logs from an earlier test
            // are never seen.
            string dir = Path.Combine(Path.GetTempPath(), "asgard3-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Profiles"));
            Directory.CreateDirectory(Path.Combine(dir, "Icons"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "icons.bni"), Path.Combine(dir, "Icons", "icons.bni"));
            // Set last, because the copy reads from the test output folder. From here on,
            // "Profiles", "Logs" and "Plugins" resolve inside the scratch folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // ToList takes a snapshot first, because closing a form takes it out of OpenForms
            // while the list is being walked.
            foreach (var other in Application.OpenForms.Cast<Form>().Where(f => f != _form).ToList()) other.Close();
            if (_form != null)
            {
                // The window goes, but the process stays for the next test: a bot left selected
                // would go on drawing its users into the next test's window.
                foreach (var bot in BotCore.Bots)
                {
                    bot.IsSelected = false;
                    bot.Con.Disconnect();
                }
                // With ForceClose false, closing asks the user first (see the exit test), and that
                // would block here.
                BotCore.ForceClose = true;
                _form.Close();
                _form.Dispose();
            }
            // BotCore and Functions are static and outlive the window, so every test starts from
            // empty lists.
            BotCore.ProfileManager?.Dispose();
            BotCore.ProfileManager = null;
            BotCore.Bots.Clear();
            Functions.Profiles.Clear();
            // Restored last, after everything that might still write relative paths into the
            // scratch folder.
            Environment.CurrentDirectory = _oldDir;
        }

        /// <summary>
        /// Runs the window's message loop until the condition holds (ten seconds at most).
        /// </summary>
        internal static void Pump(Func<bool> done, string what)
        {
            // The client's thread may add to a list while it is read here (a copy then throws
            // "Collection was modified" or finds its array too short): that read is retried.
            Func<bool> check = () =>
            {
                // Only these two exception types count as a read that raced the client's thread;
                // anything else still fails the test.
                try { return done(); }
                catch (Exception e) when (e is InvalidOperationException || e is ArgumentException) { return false; }
            };
            // 400 tries of 25 ms give the ten seconds. The window was created on this thread and
            // no Application.Run is going, so DoEvents is what lets it handle messages and timer
            // ticks.
            for (int i = 0; i < 400 && !check(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            // One last check after the loop, so a timeout fails with the text in what.
            Assert.True(check(), what);
        }
    }

    /// <summary>
    /// The Windows Forms program as a user runs it: the main window starts in a scratch
    /// folder, loads a saved profile, connects it to the stand-in server and chats with a second
    /// client.
    /// </summary>
    [Collection("server")]
    public class WinFormsTests : MainWindowTests
    {
        public WinFormsTests(ServerFixture fixture) : base(fixture, "winforms")
        {
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls. Single throws if the name is missing or used by more than
            // one control.
            return (T)_form.Controls.Find(name, true).Single();
        }


        /// <summary>
        /// Saves the profiles (loaded, connected, with a tab), opens the main window on them and
        /// waits for every tab to turn green (logged on) and every bot to be in its channel.
        /// </summary>
        private void Start(params ProfileDatabase[] profiles)
        {
            foreach (var p in profiles)
            {
                Functions.SaveProfile(p);
            }
            _form = new MainForm(new[] {"/noupdates"});
            _form.Show();
            // Only profiles with AutoLoad get a bot, so the count compares against those. A tab
            // can turn green before the bot has joined its channel, so both are waited for.
            Pump(() => BotCore.Bots.Count == profiles.Count(p => p.BotSettings.AutoLoad) && BotCore.Bots.All(b => b.MyTabPage.ImageIndex == (int)TabColors.Green && b.Con.CurrentChannel != null),
                "the bots' tabs turn green and the bots are in their channels");
        }

        private ProfileDatabase Profile(string name, BattleNetGame game = BattleNetGame.STAR, params string[] plugins)
        {
            var p = new ProfileDatabase {ConfigFile = name, ConnectionSettings = _fixture.Profile(name, game),
                BotSettings = new BotSettings {AutoLoad = true, AutoConnect = true, GUI = true, Trigger = "."}};
            p.Plugins.AddRange(plugins);
            // Winamp.dll needs WinampLib.dll beside it; every other plugin is copied alone.
            foreach (var plugin in plugins.Concat(plugins.Contains("Winamp.dll") ? new[] {"WinampLib.dll"} : new string[0]))
            {
                Directory.CreateDirectory("Plugins");
                // Climbs four folders up from the test output to the built plugins, overwriting
                // any copy already there.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "Plugins", plugin), Path.Combine("Plugins", plugin), true);
            }
            return p;
        }

        /// <summary>
        /// Answers the next input box (BotCore.InputBox) with the text, as a user typing it and pressing OK.
        /// </summary>
        private static void Answer(string text)
        {
            EventHandler answer = null;
            // Declared null first so the handler can unhook itself. It waits for a visible box,
            // answers only that one box, and setting DialogResult closes the dialog.
            answer = (s, e) =>
            {
                var box = Application.OpenForms.OfType<InputBoxDialog>().FirstOrDefault(f => f.Visible);
                if (box == null) return;
                Application.Idle -= answer;
                box.InputResponse = text;
                box.DialogResult = DialogResult.OK;
            };
            // Must be hooked before the click that opens the box, since ShowDialog blocks; Idle is
            // raised from the dialog's own loop.
            Application.Idle += answer;
        }

        private static T Field<T>(object o, string name)
        {
            // Reaches designer fields, which are private. A wrong name makes GetField return null,
            // and the test then throws.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// Types a line into the chat box and presses Enter.
        /// </summary>
        private void Type(string line)
        {
            var input = Find<TextBox>("textBox1");
            input.Text = line;
            // OnKeyPress is protected, so it is called through reflection to raise KeyPress as an
            // Enter would. Setting Text alone sends nothing.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(input, new object[] {new KeyPressEventArgs((char)Keys.Enter)});
        }

        /// <summary>
        /// The other client's lines from the bot, waited for.
        /// </summary>
        private static void Expect(ChatClient c, string text, string what)
        {
            // ToArray copies the lines first because the client's thread keeps adding to them; the
            // failure message shows every line received.
            Pump(() => c.Lines.ToArray().Any(l => l.Contains(text)), what + ": " + string.Join("\n", c.Lines.ToArray()));
        }

        [Fact]
        public void SavedProfileLoadsConnectsChatsAndAnswersCommands()
        {
            // The bot is in a channel of its own first, so the other user is a plain user there.
            Start(new ProfileDatabase
            {
                ConfigFile = "guitest",
                ConnectionSettings = _fixture.Profile("guitest", BattleNetGame.STAR, "Window"),
                BotSettings = new BotSettings {AutoLoad = true, AutoConnect = true, GUI = true, Trigger = "."}
            });
            Bot bot = BotCore.Bots[0];
            // Console and Updates always come before the profile tabs. Trim drops any padding
            // around the tab text.
            Assert.Equal(new[] {"Console", "Updates", "guitest"}, _form.Tab.TabPages.Cast<TabPage>().Select(t => t.Text.Trim()));

            using (var alice = new ChatClient(_fixture.Profile("alicegui", BattleNetGame.STAR, "Window")).Connect("Window"))
            {
                _form.Tab.SelectedTab = bot.MyTabPage;
                var channel = Find<ucListView>("ucChannel").lstView;
                Pump(() => channel.Items.Count == 2, "the channel list shows both users");
                Assert.All(channel.Items.Cast<ListViewItem>(), item => Assert.True(item.ImageIndex > 0));
                // A user who has not talked since the bot saw it is drawn idle; a talk makes it active.
                Func<bool> aliceGray = () => channel.Items["alicegui"].ForeColor == System.Drawing.Color.Gray;
                Pump(aliceGray, "a user who has not talked is gray");
                int ticks = 0;
                bot.Channel.Timer.Tick += (s, e) => ticks++;

                var input = Find<TextBox>("textBox1");
                input.Text = "hello from the window";
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(input, new object[] {new KeyPressEventArgs((char)Keys.Enter)});
                Pump(() => alice.Has("Talk guitest: hello from the window"), "the typed line reaches the other client");

                alice.Client.EnqueueMessage("hi window");
                alice.Client.EnqueueMessage("/w guitest psst");
                Pump(() => bot.Chat.Any(c => c.Args.Contains("hi window")) && bot.Whisper.Any(c => c.Args.OfType<string>().Any(s => s.Contains("psst"))),
                    "talk and whisper show in the chat");
                // Reset once the talk is seen, and two ticks are waited for, so at least one whole
                // tick runs after the talk.
                ticks = 0;
                Pump(() => ticks >= 2, "the idle timer ticks twice after the talk");
                Assert.False(aliceGray(), "a user who has just talked is not gray");

                bot.MyDatabase.AddUser("alicegui", "test", DbFlags.Template);
                alice.Client.EnqueueMessage(".ver");
                Pump(() => alice.Lines.ToArray().Any(l => l.StartsWith("Whisper guitest:") && l.Contains(Functions.BotVersion)), "the bot command is answered");
            }

            // The log folder is named after the profile and sits under the scratch folder. It is
            // polled because the lines may be written late.
            string log = Path.Combine("Logs", "guitest");
            Pump(() => Directory.Exists(log) && Directory.GetFiles(log).Any(f => File.ReadAllText(f).Contains("hi window")), "the log holds the lines");

            bot.MyMenus.DropDownItems["Disconnect"].PerformClick();
            Pump(() => bot.MyTabPage.ImageIndex == (int)TabColors.Red, "Disconnect turns the tab red");

            // Redrawn chat shows Polish letters and RTF's own characters as they were written.
            var box = new RTBControl();
            var doc = new Data.Chat.ChatDocument(null, box) {IsSelected = true};
            doc.Add(new Data.Chat.ChatItemInternalMessage(null, "zażółć {gęślą} jaźń"));
            doc.Add(new Data.Chat.ChatItemInternalMessage(null, @"ŻÓŁĆ \ ĄĘŚŹŃ"));
            doc.RegenerateData();
            // Each line is cut after its " - " prefix, and empty lines are dropped.
            Assert.Equal(new[] {"zażółć {gęślą} jaźń", @"ŻÓŁĆ \ ĄĘŚŹŃ"}, box.RTB.Lines.Where(l => l != "").Select(l => l.Substring(l.IndexOf(" - ") + 3)));
            // Lowering the line limit drops whole lines from the top.
            box.RTB.Text = "one\ntwo\nthree\nfour\nfive\n";
            box.LineLimit = 2;
            Assert.Equal(new[] {"four", "five", ""}, box.RTB.Lines);
        }
            [Fact]
        public void ProfileManagerAddsEditsClonesRenamesAndRemovesProfiles()
        {
            // Called only to copy ExamplePlugin.dll into Plugins. The profile is never saved, so
            // the window starts with just its two fixed tabs.
            Profile("unused", BattleNetGame.STAR, "ExamplePlugin.dll");
            _form = new MainForm(new[] {"/noupdates"});
            _form.Show();
            Pump(() => _form.Tab.TabPages.Count == 2, "the window starts");
            Field<ToolStripMenuItem>(_form, "toolStripMenuItem13").PerformClick();
            var pm = BotCore.ProfileManager;
            var list = Field<ListView>(pm, "grt_lv_Main");
            Action<string> pick = name =>
            {
                // Cleared first so exactly one row is selected.
                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
            };
            Action<string> select = name =>
            {
                pick(name);
                // The double-click handler, called with null arguments, loads the selected profile
                // into the edit fields.
                typeof(ProfileManagerForm).GetMethod("ListView1MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pm, new object[] {null, null});
            };
            Action<string, object> set = (name, value) =>
            {
                var c = Field<Control>(pm, name);
                if (c is CheckBox) ((CheckBox)c).Checked = (bool)value;
                else if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDownList) ((ComboBox)c).SelectedIndex = ((ComboBox)c).Items.IndexOf(value.ToString());
                else c.Text = value.ToString();
            };
            var tabs = Field<TabControl>(pm, "rst_tc_Main");

            Answer("pm1");
            Field<Button>(pm, "grt_btn_Add").PerformClick();
            select("pm1");
            var key = _fixture.Profile("pmuser").cdkey1;
            // A flat list of control-name/value pairs. Index i/2 groups them two by two
            // (0,0,1,1,…), so the list must hold an even count.
            foreach (var f in new object[]
            {
                "txtUsername", "pmuser", "txtPassword", "pw", "txtHomeChannel", "Home", "txtEmail", "a@b.c", "txtCDKeyOwner", "Owner",
                "bnetServerListCombo", "127.0.0.1", "cmbBNLSServer", "127.0.0.1", "txtBNLSPort", 9400, "cmbGame", "STAR", "cmbCDKey", key,
                "txtVersionByte", "0xD3", "cmbConnectionType", "BNLS", "cmbWarden", "Internal", "chkResetPW", true, "chkRealmLogin", true,
                "cycleRealmCharacters", true, "cb_chgPass", true, "txt_chgPass", "newpw", "IdleStatus", true, "IdleTime", 120,
                "IdleMessage", "idle text", "IdleType", "Message", "useProxy", true, "proxyServer", "127.0.0.2", "proxyPort", 1080,
                "proxyType", "Socks5", "proxyUsername", "pu", "proxyPassword", "pp", "cmbRealmFormat", "Hide_Realm_Always",
                "chkAutoConnect", true, "chkAutoLoad", false, "chkGUI", true, "chkAutoRejoin", true, "txtTrigger", "!",
                "txtLocalIp", "127.0.0.1", "txtMaxLines", 300,
            }.Select((v, i) => new {v, i}).GroupBy(x => x.i / 2, x => x.v))
                set((string)f.First(), f.Last());
            // The third tab holds the two plugin lists.
            tabs.SelectedIndex = 2;
            Field<ListBox>(pm, "listBox1").SelectedItem = "ExamplePlugin.dll";
            Field<Button>(pm, "button1").PerformClick();
            Field<Button>(pm, "rst_btn_Apply").PerformClick();

            var saved = BotCore.LoadXml<ProfileDatabase>(new UpdateItem {FilePath = Path.Combine("Profiles", "pm1.xml")});
            var c1 = saved.ConnectionSettings;
            // Expected values are listed in the same order as the fields read. The text "0xD3"
            // comes back as the number 0xD3.
            Assert.Equal(new object[] {"pmuser", "pw", "Home", "a@b.c", "Owner", "127.0.0.1", "127.0.0.1", 9400, BattleNetGame.STAR, key, 0xD3, ConnectionType.BNLS, true, true, true, true, "newpw", true, 120, "idle text", true, "127.0.0.2", 1080, "pu", "pp", true, "127.0.0.1"},
                new object[] {c1.username, c1.password, c1.homechannel, c1.email, c1.cdkeyowner, c1.bnet_server, c1.bnls_server, c1.bnls_port, c1.client, c1.cdkey1, c1.verbyte, c1.connectiontype, c1.ResetPassword, c1.LoginRealm, c1.CycleRealmCharacters, c1.ChangePassword, c1.NewPassword, c1.Idle, c1.IdleTime, c1.IdleMessage, c1.UseProxy, c1.ProxyServer, c1.ProxyPort, c1.ProxyUsername, c1.ProxyPassword, c1.AutoRejoin, c1.LocalIP});
            Assert.Equal(new object[] {"Socks5", FormatUserNameType.Hide_Realm_Always, true, false, true, "!", 300, "ExamplePlugin.dll"},
                new object[] {c1.ProxyType.ToString(), saved.BotSettings.UserRealmFormat, saved.BotSettings.AutoConnect, saved.BotSettings.AutoLoad, saved.BotSettings.GUI, saved.BotSettings.Trigger, saved.BotSettings.LineLimit, string.Join(",", saved.Plugins)});

            // The plugin comes back in the profile's list and is taken out again.
            select("pm1");
            // On reselecting, listBox2 shows the plugins the profile holds.
            Assert.Equal(new object[] {"ExamplePlugin.dll"}, Field<ListBox>(pm, "listBox2").Items.Cast<object>());
            Field<ListBox>(pm, "listBox2").SelectedItem = "ExamplePlugin.dll";
            Field<Button>(pm, "button2").PerformClick();
            Field<Button>(pm, "rst_btn_Apply").PerformClick();
            Assert.Empty(BotCore.LoadXml<ProfileDatabase>(new UpdateItem {FilePath = Path.Combine("Profiles", "pm1.xml")}).Plugins);

            Answer("pm2");
            // pm1 is still selected, so it is what gets cloned.
            Field<Button>(pm, "grt_btn_Clone").PerformClick();
            Assert.Equal("pmuser", BotCore.LoadXml<ProfileDatabase>(new UpdateItem {FilePath = Path.Combine("Profiles", "pm2.xml")}).ConnectionSettings.username);

            // A rename to another profile's name changes nothing.
            pick("pm2");
            Answer("pm1");
            Field<Button>(pm, "grt_btn_Rename").PerformClick();
            Assert.True(File.Exists(Path.Combine("Profiles", "pm2.xml")), "the profile keeps its file");
            // The refused rename leaves the profile list and its order unchanged.
            Assert.Equal(new[] {"pm1", "pm2"}, Functions.Profiles.Select(p => p.ConfigFile));

            pick("pm2");
            Answer("pm3");
            Field<Button>(pm, "grt_btn_Rename").PerformClick();
            Assert.False(File.Exists(Path.Combine("Profiles", "pm2.xml")), "Rename moves the file");
            Assert.Equal("pmuser", BotCore.LoadXml<ProfileDatabase>(new UpdateItem {FilePath = Path.Combine("Profiles", "pm3.xml")}).ConnectionSettings.username);

            pick("pm3");
            Field<Button>(pm, "grt_btn_Remove").PerformClick();
            Assert.False(File.Exists(Path.Combine("Profiles", "pm3.xml")), "Remove deletes the file");
            Assert.Equal(new[] {"pm1"}, Functions.Profiles.Select(p => p.ConfigFile));
            Assert.Equal(new[] {"pm1"}, list.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void FriendsAndClanListsFollowTheServerAndTheirMenusAct()
        {
            Start(Profile("wfclan", BattleNetGame.W3XP));
            Bot bot = BotCore.Bots[0];
            _form.Tab.SelectedTab = bot.MyTabPage;
            var lists = _form.Lists;
            var channel = Find<ucListView>("ucChannel").lstView;
            var friends = Find<ucListView>("ucFriends").lstView;
            var clan = Find<ucListView>("ucClan").lstView;

            using (var carl = new ChatClient(_fixture.Profile("wfcarl")).Connect())
            {
                Pump(() => channel.Items.ContainsKey("wfcarl"), "carl in the channel list");
                channel.Items["wfcarl"].Selected = true;
                Field<ToolStripMenuItem>(lists, "toolStripMenuItem14").PerformClick(); // Friend
                // Column 2 is the friend's status.
                Pump(() => friends.Items.ContainsKey("wfcarl") && friends.Items["wfcarl"].SubItems[2].Text == "CHAT", "carl listed as a friend in chat");
            }
            Pump(() => friends.Items["wfcarl"].SubItems[2].Text == "OFFLINE", "the friend's update shows him offline");
            // Safelist, Clear Flags and Ban go on past a selected friend who is not in the channel
            // (both are gone from it, and shown offline, before the friends list is drawn: the
            // client's thread changes its rows).
            using (new ChatClient(_fixture.Profile("wfdora")).Connect())
            {
                Pump(() => channel.Items.ContainsKey("wfdora"), "dora in the channel list");
                channel.Items["wfdora"].Selected = true;
                Field<ToolStripMenuItem>(lists, "toolStripMenuItem14").PerformClick(); // Friend
                Pump(() => friends.Items.ContainsKey("wfdora"), "dora listed as a friend");
            }
            Pump(() => !channel.Items.ContainsKey("wfdora") && friends.Items["wfdora"].SubItems[2].Text == "OFFLINE", "dora gone from the channel and shown offline");
            // Index 1 is the friends tab and index 2 the clan tab.
            lists.MyTabs.SelectedIndex = 1;
            friends.Items["wfcarl"].Selected = true;
            friends.Items["wfdora"].Selected = true;
            Field<ToolStripMenuItem>(lists, "safelistToolStripMenuItem").PerformClick();
            // Only dora's flags are checked, since carl is selected too.
            Assert.Equal(DbFlags.Sacred, bot.MyDatabase.FindUser("wfdora")?.Flags);
            Field<ToolStripMenuItem>(lists, "clearFlagsToolStripMenuItem").PerformClick();
            Assert.Null(bot.MyDatabase.FindUser("wfdora"));
            Field<ToolStripMenuItem>(lists, "toolStripMenuItem13").PerformClick(); // Ban
            Assert.Equal(DbFlags.Banned, bot.MyDatabase.FindUser("wfdora")?.Flags);
            // Both stay selected, so Unfriend removes both.
            lists.MyTabs.SelectedIndex = 1;
            friends.Items["wfcarl"].Selected = true;
            Field<ToolStripMenuItem>(lists, "toolStripMenuItem15").PerformClick(); // Unfriend
            Pump(() => friends.Items.Count == 0, "Unfriend removes them");

            using (var alice = new ChatClient(_fixture.Profile("wfalice", BattleNetGame.W3XP)))
            using (var bob = new ChatClient(_fixture.Profile("wfbob", BattleNetGame.W3XP)))
            {
                // Set before connecting, so the invitation sent by createclan is accepted.
                alice.AcceptClanInvitations();
                bob.AcceptClanInvitations();
                alice.Connect();
                bob.Connect();
                bot.MyDatabase.AddUser("wfalice", "test", DbFlags.Admin);
                // createclan's fields are split on ';', so its line is not split into commands.
                alice.Client.EnqueueMessage(".createclan wfalice wfbob;WF;Win Forms");
                lists.MyTabs.SelectedIndex = 2;
                // The bot and the two invited users make three.
                Pump(() => clan.Items.Count == 3 && clan.Items[0].Name == "wfclan", "the clan list shows the three founders, the chieftain first");
                var disband = new DataBuffer();
                disband.InsertInt32(1);
                // The bot sends the disband itself; the list must follow the server's answer.
                bot.Con.SendBnetPacket(BattleNetPacketID.SID_CLANDISBAND, disband);
                Pump(() => clan.Items.Count == 0, "the clan list empties when the bot is out of its clan");
            }
        }

        [Fact]
        public void BotCommandsAnswerAndAct()
        {
            Start(Profile("wfcmd"));
            Bot bot = BotCore.Bots[0];
            using (var alice = new ChatClient(_fixture.Profile("wfcmdalice")).Connect())
            {
                bot.MyDatabase.AddUser("wfcmdalice", "test", DbFlags.Owner | DbFlags.Admin | DbFlags.Template);
                bot.MyDatabase.Save(); // rp and reload read it again
                Expect(alice, "wfcmd: ", "the bot in the channel");
                alice.Client.EnqueueMessage(".plugins;whisper");
                Expect(alice, "Loaded Plugins: 0", "plugins, chained with ';'");
                Expect(alice, "Talk wfcmd: Always Whisper: False", "whisper toggles AlwaysWhisper, so the bot now talks");
                // The trailing space is part of the format and must survive the save and the
                // reload.
                alice.Client.EnqueueMessage(".timestamp [{0}] ");
                Expect(alice, "Time Stamp Format: [{0}]", "timestamp");
                alice.Client.EnqueueMessage(".rp");
                Expect(alice, "Plugins Reloaded.", "rp");
                alice.Client.EnqueueMessage(".reload");
                Expect(alice, "Reloading profile settings from config file.", "reload");
                // Read after .reload, so this is the value written to and read back from the
                // config file.
                Assert.Equal("[{0}] ", Functions.FindProfile("wfcmd").BotSettings.TimeStampFormat);
                alice.Client.EnqueueMessage(".realmcharacters");
                Expect(alice, "(REALM) Not connected.", "realmcharacters without a realm");
                alice.Client.EnqueueMessage("/w wfcmd hi");
                // alice whispered just before, so she is the last whisperer that .r answers.
                alice.Client.EnqueueMessage("/w wfcmd .r back to you");
                Expect(alice, "Whisper wfcmd: back to you", "r answers the last whisperer");
                alice.Client.EnqueueMessage(".clear");
                // Fewer than three rather than none, since lines may arrive after the clear.
                Pump(() => bot.Chat.Count() < 3, "clear empties the chat");
                alice.Client.EnqueueMessage(".packetjoin Elsewhere");
                Pump(() => bot.Con.CurrentChannel == "Elsewhere", "packetjoin joins the channel");
                // With no trigger a plain line is no command, and "\\" still runs one.
                bot.Pro.BotSettings.Trigger = "";
                alice.Client.EnqueueMessage("/w wfcmd about");
                // The C# string holds two backslashes, and that is what goes over the wire.
                alice.Client.EnqueueMessage("/w wfcmd \\\\timestamp ({0}) ");
                Expect(alice, "Time Stamp Format: ({0})", "\\\\ runs a command without a trigger");
                // "about" must not have run as a command while there is no trigger.
                Assert.DoesNotContain(alice.Lines.ToArray(), l => l.Contains(Functions.BotVersion));
            }
            // A plugin's SaveProfile from the window's thread writes the profile.
            bot.Pro.BotSettings.LineLimit = 123;
            // Called from the test thread, which is the window's thread.
            new PluginInterface(bot, null).SaveProfile(bot.Pro);
            Assert.Equal(123, BotCore.LoadXml<ProfileDatabase>(new UpdateItem {FilePath = Path.Combine("Profiles", "wfcmd.xml")}).BotSettings.LineLimit);
        }

        [Fact]
        public void FiltersBansDisplayTogglesConnectAllDisconnectAllAndUnload()
        {
            var a = Profile("wffa");
            var b = Profile("wffb");
            a.ConnectionSettings.homechannel = "Filters"; // alone there, so it is the channel's operator
            Start(a, b);
            Bot bot = BotCore.Bots.Single(x => x.Pro.ConfigFile == "wffa");
            _form.Tab.SelectedTab = bot.MyTabPage;
            // Some items are on the bot menu itself and the rest sit under its Display submenu.
            Func<string, ToolStripItem> menu = name => bot.MyMenus.DropDownItems[name] ?? Item(bot.MyMenus.DropDownItems, "Display").DropDownItems[name];
            Func<string, bool> shown = text => bot.Chat.Any(c => c.Args.OfType<string>().Any(s => s.Contains(text)));

            // A join and leave inside the queue's two seconds cancel out; a join that stays shows.
            using (new ChatClient(_fixture.Profile("wffcarl", BattleNetGame.STAR, "Filters")).Connect("Filters")) { }
            using (var alice = new ChatClient(_fixture.Profile("wffalice", BattleNetGame.STAR, "Filters")).Connect("Filters"))
            {
                Pump(() => bot.Chat.OfType<Data.Chat.ChatItemUserJoin>().Any(), "alice's join shown after the queue's delay");
                Assert.DoesNotContain(bot.Chat, c => c.Args.OfType<string>().Any(s => s.Contains("wffcarl")));
                // Turned off while alice is still there, so her leave is not shown.
                menu("Display-Joins-Leaves").PerformClick();
                Assert.False(bot.Pro.BotSettings.ShowJoinsAndLeaves);
            }
            Pump(() => !bot.Con.UserList.UsersInChannel.Any(u => u.User.Name == "wffalice"), "alice left");
            Assert.Empty(bot.Chat.OfType<Data.Chat.ChatItemUserLeave>());

            // Bans whose reason is a ban filter word are hidden while Display Automated Bans is off.
            menu("Display-Bans").PerformClick();
            Assert.False(bot.Pro.BotSettings.ShowBans);
            bot.Con.EnqueueMessage("/ban wffx pingban");
            bot.Con.EnqueueMessage("/ban wffy spam");
            Pump(() => shown("wffy was banned"), "the other ban shows");
            Assert.False(shown("wffx was banned"));
            // The hidden ban is still counted.
            Assert.Equal(2, bot.BanCount);

            menu("Filters").PerformClick();
            Assert.Equal(!a.BotSettings.Filters, bot.Pro.BotSettings.Filters);
            menu("Commands").PerformClick();
            Assert.True(shown("Command: VER"));
            menu("ShowFilters").PerformClick();
            Assert.True(shown("[Profile] No Filters."));
            menu("ResetFilters").PerformClick();

            Field<ToolStripMenuItem>(_form, "toolStripMenuItem3").PerformClick(); // Disconnect All
            Pump(() => BotCore.Bots.All(x => x.MyTabPage.ImageIndex == (int)TabColors.Red), "Disconnect All turns every tab red");
            Field<ToolStripMenuItem>(_form, "toolStripMenuItem2").PerformClick(); // Connect All
            Pump(() => BotCore.Bots.All(x => x.MyTabPage.ImageIndex == (int)TabColors.Green), "Connect All connects them again");

            // The bot shown on the first profile tab is unloaded from its menu; the other bot's tab
            // takes its place, and the unloaded bot no longer draws into the window's lists.
            Bot first = ((TabPageEx)_form.Tab.TabPages[2]).Bot;
            _form.Tab.SelectedTab = first.MyTabPage;
            first.MyMenus.DropDownItems["Unload"].PerformClick();
            Assert.Equal(new[] {"wffa", "wffb"}.Where(n => n != first.Pro.ConfigFile), BotCore.Bots.Select(x => x.Pro.ConfigFile));
            Assert.DoesNotContain(first.MyTabPage, _form.Tab.TabPages.Cast<TabPage>());
            Assert.False(first.IsSelected, "the unloaded bot is no longer the window's shown bot");
        }

        [Fact]
        public void ALongLineWithoutSpacesGoesOutWholeAndInOrder()
        {
            // alice is there first, so the bot lists her at once and leaves no join held after the test.
            using (var alice = new ChatClient(_fixture.Profile("wfsplitalice")).Connect())
            {
                Start(Profile("wfsplit"));
                _form.Tab.SelectedTab = BotCore.Bots[0].MyTabPage;
                Expect(alice, "wfsplit: ", "the bot in the channel");
                // 300 characters with no space split at 210: head is 210 and tail 90.
                string head = new string('a', 210), tail = new string('b', 90);
                Type(head + tail);
                Expect(alice, "Talk wfsplit: " + tail, "the rest of the line");
                Assert.Equal(new[] {"Talk wfsplit: " + head, "Talk wfsplit: " + tail}, alice.Lines.ToArray().Where(l => l.StartsWith("Talk wfsplit:")));

                // A line whose only space is early, one over 420 characters without spaces and one
                // whose space lies past 210 in a line over 420 go out whole, in pieces of at most 210.
                Func<string[]> talk = () => alice.Lines.ToArray().Where(l => l.StartsWith("Talk wfsplit: ")).Select(l => l.Substring(14)).ToArray();
                // 306 characters go out as "hello " plus 204 c's, then 96 c's.
                Type("hello " + new string('c', 300));
                // 500 characters go out as 210, 210 and 80.
                Type(new string('d', 500));
                // 500 characters: the space at 300 lies past 210, so they go out as 210 e's, 90
                // e's, then the space and 199 f's (200). Two, three and three pieces plus head and
                // tail make the ten waited for.
                Type(new string('e', 300) + " " + new string('f', 199));
                Pump(() => talk().Length >= 10, "the pieces of the three lines");
                Assert.Equal(new[] {head, tail, "hello " + new string('c', 204), new string('c', 96), new string('d', 210), new string('d', 210), new string('d', 80),
                    new string('e', 210), new string('e', 90), " " + new string('f', 199)}, talk());

                // Enter on the Updates tab sends nothing; with both fixed tabs hidden the bot's tab
                // is the first, and its line goes out.
                _form.Tab.SelectedTab = _form.UpdateTab;
                Type("on updates");
                // These two clicks hide Console and Updates, so the bot's tab becomes the first.
                Field<ToolStripMenuItem>(_form, "toggleConsoleTabToolStripMenuItem").PerformClick();
                Field<ToolStripMenuItem>(_form, "toggleUpdatesTabToolStripMenuItem").PerformClick();
                _form.Tab.SelectedTab = BotCore.Bots[0].MyTabPage;
                Type("on the first tab");
                Pump(() => talk().Contains("on the first tab"), "the line typed on the first tab");
                Assert.DoesNotContain("on updates", talk());
            }
        }

        [Fact]
        public void AnOperatorsRowMovesToTheTopAndEachUserIsListedOnce()
        {
            // Connected first and not in a using, so it is Rows' operator until it is disposed
            // below.
            var op = new ChatClient(_fixture.Profile("wfrowop", BattleNetGame.STAR, "Rows")).Connect("Rows");
            var p = Profile("wfrow");
            p.ConnectionSettings.homechannel = "Rows";
            Start(p);
            Bot bot = BotCore.Bots[0];
            _form.Tab.SelectedTab = bot.MyTabPage;
            var channel = Find<ucListView>("ucChannel").lstView;
            Func<string[]> rows = () => channel.Items.Cast<ListViewItem>().Select(i => i.Name).ToArray();
            Pump(() => rows().Length == 2, "both users listed");
            // Taken while the bot is a plain user, to see it change once the bot holds the
            // operator's flags.
            int icon = channel.Items["wfrow"].ImageIndex;

            // The operator leaves, so the bot gets the operator's flags and icon; then it comes back.
            op.Dispose();
            Pump(() => !rows().Contains("wfrowop") && channel.Items.Cast<ListViewItem>().Any(i => i.Name == "wfrow" && i.ImageIndex != icon), "the bot shown as the operator");
            Assert.Equal(new[] {"wfrow"}, rows());
            using (new ChatClient(_fixture.Profile("wfrowop", BattleNetGame.STAR, "Rows")).Connect("Rows"))
            {
                Pump(() => rows().Contains("wfrowop"), "the other user listed again");
                // The bot keeps the top row now that it is the operator.
                Assert.Equal(new[] {"wfrow", "wfrowop"}, rows());
            }
            // A user who talks and is handed the operator's flags while the join is held is shown
            // joining first.
            using (var op2 = new ChatClient(_fixture.Profile("wfrowop2", BattleNetGame.STAR, "Order")).Connect("Order"))
            using (var dave = new ChatClient(_fixture.Profile("wfrowdave", BattleNetGame.STAR, "Order")))
            {
                bot.Con.EnqueueMessage("/join Order");
                Pump(() => bot.Con.CurrentChannel == "Order", "the bot in the other channel");
                // Connected only after the bot is in Order, so dave's join goes into the held
                // queue.
                dave.Connect("Order");
                dave.Client.EnqueueMessage("first words");
                op2.Client.EnqueueMessage("/designate wfrowdave");
                // op2 leaves after the designate, so dave is handed the operator's flags while his
                // join is still held.
                op2.Client.EnqueueMessage("/join Elsewhere");
                Func<Data.Chat.ChatItem[]> daves = () => bot.Chat.ToArray().Where(c => c.Item?.User.Name == "wfrowdave").ToArray();
                Pump(() => daves().Length == 2, "dave's join and talk shown");
                Assert.IsType<Data.Chat.ChatItemUserJoin>(daves()[0]);
            }
        }

        [Fact]
        public void ExitWithAConnectedBotDisconnectsItWhileTheWindowIsThere()
        {
            Start(Profile("wfexit"));
            Bot bot = BotCore.Bots[0];
            // Bot > Exit asks first; Yes is clicked.
            EventHandler yes = (s, e) =>
            {
                // Matched by type name. The handler stays hooked until the finally below.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box != null) box.DialogResult = DialogResult.Yes;
            };
            Application.Idle += yes;
            string saved = Path.Combine("Profiles", "wfexit.xml");
            // Deleted first, so the file found afterwards was written by the close.
            File.Delete(saved);
            try
            {
                // False so closing asks first, as a user's Exit does.
                BotCore.ForceClose = false;
                _form.Close();
            }
            finally
            {
                // Unhooked in finally so it answers no box in a later test.
                Application.Idle -= yes;
            }
            Assert.True(_form.IsDisposed, "the window closed");
            Assert.True(File.Exists(saved), "the profile is saved before the window closes");
            Assert.False(bot.Con.IsConnected);
            Assert.Contains(_form.ConsoleRTF, c => c.Args.OfType<string>().Any(a => a.Contains("[wfexit] BNET Disconnected")));
        }
    }
}
