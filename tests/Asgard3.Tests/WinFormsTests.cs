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
using Asgard3.Forms;
using Asgard3.UserControls;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The Windows Forms program (001) as a user runs it: the main window starts in a scratch
    /// folder, loads a saved profile, connects it to the stand-in server and chats with a second
    /// client. Needs a display (xvfb-run).
    /// </summary>
    [Collection("server")]
    public class WinFormsTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        private readonly string _oldDir = Environment.CurrentDirectory;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "asgard3-winforms-" + Guid.NewGuid().ToString("N"));
        private MainForm _form;

        public WinFormsTests(ServerFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(Path.Combine(_dir, "Profiles"));
            Directory.CreateDirectory(Path.Combine(_dir, "Icons"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "icons.bni"), Path.Combine(_dir, "Icons", "icons.bni"));
            Environment.CurrentDirectory = _dir;
        }

        public void Dispose()
        {
            if (_form != null)
            {
                foreach (var bot in BotCore.Bots) bot.Con.Disconnect();
                BotCore.ForceClose = true;
                _form.Close();
                _form.Dispose();
            }
            BotCore.Bots.Clear();
            Functions.Profiles.Clear();
            Environment.CurrentDirectory = _oldDir;
        }

        /// <summary>
        /// Runs the window's message loop until the condition holds (ten seconds at most).
        /// </summary>
        private static void Pump(Func<bool> done, string what)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            Assert.True(done(), what);
        }

        private T Find<T>(string name) where T : Control
        {
            return (T)_form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void SavedProfileLoadsConnectsChatsAndAnswersCommands()
        {
            Functions.SaveProfile(new ProfileDatabase
            {
                ConfigFile = "guitest",
                ConnectionSettings = _fixture.Profile("guitest"),
                BotSettings = new BotSettings {AutoLoad = true, AutoConnect = true, GUI = true, Trigger = "."}
            });
            _form = new MainForm(new[] {"/noupdates"});
            _form.Show();
            Pump(() => BotCore.Bots.Count == 1 && BotCore.Bots[0].MyTabPage.ImageIndex == (int)TabColors.Green, "the bot's tab turns green");
            Bot bot = BotCore.Bots[0];
            Assert.Equal(new[] {"Console", "Updates", "guitest"}, _form.Tab.TabPages.Cast<TabPage>().Select(t => t.Text.Trim()));

            using (var alice = new ChatClient(_fixture.Profile("alicegui")).Connect())
            {
                _form.Tab.SelectedTab = bot.MyTabPage;
                var channel = Find<ucListView>("ucChannel").lstView;
                Pump(() => channel.Items.Count == 2, "the channel list shows both users");
                Assert.All(channel.Items.Cast<ListViewItem>(), item => Assert.True(item.ImageIndex > 0));

                var input = Find<TextBox>("textBox1");
                input.Text = "hello from the window";
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(input, new object[] {new KeyPressEventArgs((char)Keys.Enter)});
                Pump(() => alice.Has("Talk guitest: hello from the window"), "the typed line reaches the other client");

                alice.Client.EnqueueMessage("hi window");
                alice.Client.EnqueueMessage("/w guitest psst");
                Pump(() => bot.Chat.Any(c => c.Args.Contains("hi window")) && bot.Whisper.Any(c => c.Args.OfType<string>().Any(s => s.Contains("psst"))),
                    "talk and whisper show in the chat");

                bot.MyDatabase.AddUser("alicegui", "test", DbFlags.Template);
                alice.Client.EnqueueMessage(".ver");
                Pump(() => alice.Lines.ToArray().Any(l => l.StartsWith("Whisper guitest:") && l.Contains(Functions.BotVersion)), "the bot command is answered");
            }

            string log = Path.Combine("Logs", "guitest");
            Pump(() => Directory.Exists(log) && Directory.GetFiles(log).Any(f => File.ReadAllText(f).Contains("hi window")), "the log holds the lines");

            bot.MyMenus.DropDownItems["Disconnect"].PerformClick();
            Pump(() => bot.MyTabPage.ImageIndex == (int)TabColors.Red, "Disconnect turns the tab red");
        }
    }
}
