using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The AutoAnswerTrivia, SimpleQueueSystem, ExamplePlugin, Toolkit and Winamp plugins, each loaded by a profile that lists it into the console
    /// program and used from other accounts in the channel.
    /// </summary>
    [Collection("server")]
    public class PluginTests
    {
        readonly ServerFixture server;

        public PluginTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The bot and the given accounts in one channel, the bot's user database giving "name:flags".
        /// </summary>
        (ConsoleHost, ChatClient[]) Join(string bot, string plugin, string[] accounts, params string[] users)
        {
            // All accounts and the bot share the channel named bot + "Room".
            var host = new ConsoleHost(server.Profile(bot, channel: bot + "Room"), new[] { plugin }, users);
            // The accounts connect before the bot, so the first one sees the bot's join.
            var clients = accounts.Select(a => new ChatClient(server.Profile(a, channel: bot + "Room")).Connect(bot + "Room")).ToArray();
            host.Bot.Con.Connect();
            // Once that join is seen, the bot and all accounts are in the room.
            clients[0].WaitFor("Join " + bot + ": RATS");
            return (host, clients);
        }

        static void Leave(ConsoleHost host, ChatClient[] clients)
        {
            // Clients are closed before the host.
            foreach (var c in clients)
                c.Dispose();
            host.Dispose();
        }

        static ToolStripMenuItem MenuItem(ConsoleHost host, string field, string text)
        {
            // Exactly one plugin must be loaded. The menu field is read by reflection whether it
            // is public or not.
            IPlugin plugin = host.Bot.Plugins.Single();
            var menu = (ToolStripMenuItem)plugin.GetType().GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(plugin);
            // Exactly one item may have this text.
            return menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        static DateTime WaitAt(ChatClient client, string line)
        {
            client.WaitFor(line);
            // This is the time the line was seen, a little after it arrived.
            return DateTime.Now;
        }

        [Fact]
        public void TriviaAnswersAQuestionItLearnedFromAWatchedBot()
        {
            var (host, c) = Join("trivia", "AutoAnswerTrivia.dll", new[] { "quizzer", "quizbot", "nosy" }, "quizzer:QI");
            try
            {
                // nosy has no flags. The Single checks below show that neither of its commands got
                // an answer.
                c[2].Client.EnqueueMessage(".AddTrivia quizbot");
                c[0].Client.EnqueueMessage(".AddTrivia quizbot");
                c[0].WaitFor("Talk trivia: Trivia bot added for QUIZBOT");
                c[1].Client.EnqueueMessage("(Science.Chemistry) $1.50: What is H2O?");
                c[1].Client.EnqueueMessage("The answer(s): water");
                // The same question again, with a different value, is answered from what was
                // learned.
                c[1].Client.EnqueueMessage("(Science.Chemistry) $2.00: What is H2O?");
                c[0].WaitFor("Talk trivia: water");
                c[2].Client.EnqueueMessage(".TriviaQuestions");
                c[0].Client.EnqueueMessage(".TriviaQuestions");
                c[0].WaitFor("Talk trivia: Current known questions: 1.");
                Assert.Single(c[0].Lines.ToList(), l => l.StartsWith("Talk trivia: Current"));
                Assert.Single(c[0].Lines.ToList(), l => l.StartsWith("Talk trivia: Trivia bot added"));
                // Questions are saved per bot as "<bot>-Questions.xml".
                string saved = File.ReadAllText(Path.Combine(host.Folder, "Plugins", "AutoAnswerTrivia", "trivia-Questions.xml"));
                Assert.Contains("<Question>What is H2O?</Question>", saved);
                Assert.Contains("<Answer>water</Answer>", saved);
            }
            finally
            {
                Leave(host, c);
            }
        }

        [Fact]
        public void SimpleQueuePacesABurstAndIsClearedByAnAdmin()
        {
            // Taken before the bot connects, so it is earlier than "one" was sent.
            DateTime loaded = DateTime.Now;
            var (host, c) = Join("simpleq", "SimpleQueueSystem.dll", new[] { "qboss", "qnosy" }, "qboss:I");
            try
            {
                foreach (string line in new[] { "one", "two", "three" })
                    host.Bot.Con.EnqueueMessage(line);
                c[0].WaitFor("Talk simpleq: one");
                // qnosy has no flags.
                c[1].Client.EnqueueMessage(".cq");
                // The credit starts at 4500 and grows 10 every 10 ms; a short line costs 3800.
                DateTime two = WaitAt(c[0], "Talk simpleq: two");
                // Worked numbers: 4500 - 3800 leaves 700 after "one". Reaching 3800 again takes
                // 3100 more, about 3.1 s, above the 2.5 s asserted.
                Assert.True((two - loaded).TotalSeconds > 2.5);
                c[0].Client.EnqueueMessage(".clearq");
                DateTime cleared = WaitAt(c[0], "Whisper simpleq: Queue Cleared!");
                // The answer is paced like the lines, so it also comes about 3.1 s after "two".
                Assert.True((cleared - two).TotalSeconds > 2.5);
                // "three" was still queued when the queue was cleared.
                Assert.False(c[0].Has("Talk simpleq: three"));

                Assert.NotNull(MenuItem(host, "MyMenu", "Clear Queue"));
                MenuItem(host, "MyMenu", "Unload Me").PerformClick();
                // Unloading takes the plugin's queue system off the connection.
                Assert.Null(host.Bot.Con.QueueSystem);
                Assert.Empty(host.Bot.Plugins);
            }
            finally
            {
                Leave(host, c);
            }
        }

        [Fact]
        public void ExamplePluginAddsItsUserPacesChatAndListsTheChannel()
        {
            // A reader with nothing left gives -1 for a number.
            var reader = new CommandReader("7");
            Assert.Equal(7, reader.GetNumber());
            Assert.Equal(-1, reader.GetNumber());
            var (host, c) = Join("example", "ExamplePlugin.dll", new[] { "exwatch" });
            try
            {
                DbUser robin = host.Bot.MyDatabase.FindUser("Robin");
                // The plugin adds Robin with every flag but Admin and saves the database.
                Assert.Equal(DbFlags.All & ~DbFlags.Admin, robin.Flags);
                Assert.Contains("Robin", File.ReadAllText(Path.Combine(host.Folder, "Databases", "example.xml")));

                host.Bot.Con.EnqueueMessage("first line");
                host.Bot.Con.EnqueueMessage("second line");
                DateTime first = WaitAt(c[0], "Talk example: first line");
                Assert.True((WaitAt(c[0], "Talk example: second line") - first).TotalSeconds > 3.5);

                var chat = new List<string>();
                // Subscribed before the click, so that the listing is captured.
                host.Bot.EventPluginMessage += (plugin, color, text) => chat.Add(text);
                MenuItem(host, "myMenu", "Users in Channel").PerformClick();
                Assert.Contains("exwatch", chat);
                // The listing includes the bot itself.
                Assert.Contains("example", chat);
                MenuItem(host, "myMenu", "Unload Me").PerformClick();
                Assert.Empty(host.Bot.Plugins);
            }
            finally
            {
                Leave(host, c);
            }
        }

        [Fact]
        public void ToolkitAnswersLookUpsFromThePagesTheWebServes()
        {
            // The folder mirrors host/path, so each page sits at the path of the URL the plugin
            // requests.
            string web = Path.Combine(Path.GetTempPath(), "asgard3-web-" + Guid.NewGuid().ToString("N"));
            var pages = new Dictionary<string, string>
            {
                { "www.wolframalpha.com/input/?i=+pi", "<html><body><h2>Input:</h2><div class=\"output\"><img alt=\"pi\"></div><div class=\"output\"><img alt=\"3.14159\\n(decimal)\"></div></body></html>" },
                { "translate.google.com/translate_t?hl=&ie=UTF-8&text=hello+world&sl=en&tl=es", "<html><body><span id=\"x\"></span><span id=\"result_box\"><span>hola mundo</span></span></body></html>" },
                { "twitter.com/users/show/asgardbot.xml", "<user><name>Asgard</name><status><text>Now in the channel</text></status></user>" },
                { "translate.google.com/translate_t?hl=&ie=UTF-8&text=hello+sir&sl=en&tl=es", "<html><body><span id=\"result_box\"><span>hola se\u00f1or</span></span></body></html>" },
            };
            // Four look-ups in a row to one site: each response is closed, so none waits for a connection.
            string[] queries = { "asgard bot", "peru capital", "oslo", "lima" };
            foreach (var query in queries)
                pages.Add("www.google.com/search?hl=en&source=hp&q=+" + query.Replace(' ', '+') + "&aq=f&aql=&aqi=g9g-z1&oq=",
                    "<html><body><h2 class=\"hd\">Search</h2><h2 class=\"r\"><a href=\"/\">About " + query + "</a></h2></body></html>");
            foreach (var page in pages)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(web, page.Key)));
                File.WriteAllText(Path.Combine(web, page.Key), page.Value);
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "WebStandIn.exe");
            // Output is redirected so that its READY line can be read below.
            var proxy = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", standIn, port, web)) { UseShellExecute = false, RedirectStandardOutput = true });
            // DefaultWebProxy is process-wide, so it is restored in the finally block.
            IWebProxy old = WebRequest.DefaultWebProxy;
            var (host, c) = Join("toolkit", "Toolkit.dll", new[] { "toolop", "toolnosy" }, "toolop:O");
            try
            {
                Assert.StartsWith("READY", proxy.StandardOutput.ReadLine());
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                // toolnosy has no flag. The count below shows it got no Google answer.
                c[1].Client.EnqueueMessage(".google asgard bot");
                foreach (var query in queries)
                {
                    c[0].Client.EnqueueMessage(".google " + query);
                    c[0].WaitFor("Talk toolkit: Google: About " + query);
                }
                c[0].Client.EnqueueMessage(".wolfram pi");
                // The alt text holds a literal backslash-n, which the answer splits into two
                // lines.
                c[0].WaitFor("Talk toolkit: Wolfram: 3.14159");
                c[0].WaitFor("Talk toolkit: Wolfram: (decimal)");
                c[0].Client.EnqueueMessage(".translate spanish hello world");
                c[0].WaitFor("Talk toolkit: Translation: hola mundo");
                c[0].Client.EnqueueMessage(".twitter asgardbot");
                c[0].WaitFor("Talk toolkit: Twitter: Now in the channel");
                Assert.Equal(queries.Length, c[0].Lines.ToList().Count(l => l.StartsWith("Talk toolkit: Google")));
                // Text past ASCII comes through; no page, or a language without text, is answered.
                c[0].Client.EnqueueMessage(".translate spanish hello sir");
                // The page is written as UTF-8, and the ñ must come through in the answer.
                c[0].WaitFor("Talk toolkit: Translation: hola se\u00f1or");
                c[0].Client.EnqueueMessage(".google nowhere");
                // No page exists for "nowhere", so each look-up fails.
                c[0].WaitFor("Talk toolkit: Google: Unhandled response type");
                c[0].Client.EnqueueMessage(".wolfram nowhere");
                c[0].WaitFor("Talk toolkit: Wolfram: Unhandled response type");
                c[0].Client.EnqueueMessage(".translate spanish");
                // With no text to translate, no matching page exists.
                c[0].WaitFor("Talk toolkit: Translation: Unhandled response type");
            }
            finally
            {
                WebRequest.DefaultWebProxy = old;
                proxy.Kill();
                Leave(host, c);
                Directory.Delete(web, true);
            }
        }

        [Fact]
        public void WinampCommandsDriveThePlayerAndShowTheSong()
        {
            var (host, c) = Join("winamp", "Winamp.dll", new[] { "dj", "djnosy" }, "dj:H");
            try
            {
                // Beta has no #EXTINF line, so its title comes from the file name without the
                // folder or extension.
                File.WriteAllLines(Path.Combine(host.Folder, "Winamp.m3u"), new[] { "#EXTM3U", "#EXTINF:200,Alpha", "music/a.mp3", "music/Beta.ogg", "#EXTINF:180,Gamma", "c.mp3" });
                // djnosy has no flags. The first "song" still shows track 1, so this "next" had no
                // effect.
                c[1].Client.EnqueueMessage(".winamp next");
                foreach (var step in new[] { "song:1/3) - Alpha [Stopped]", "play:1/3) - Alpha", "next:2/3) - Beta", "pause:2/3) - Beta [Paused]",
                    "prev:1/3) - Alpha [Paused]", "play 3:3/3) - Gamma", "stop:3/3) - Gamma [Stopped]" })
                {
                    // Each step is "command:expected text"; neither part may hold a colon.
                    c[0].Client.EnqueueMessage(".winamp " + step.Split(':')[0]);
                    c[0].WaitFor("Whisper winamp: Winamp - (" + step.Split(':')[1]);
                }
                // One answer per step and none more.
                Assert.Equal(7, c[0].Lines.Count(l => l.StartsWith("Whisper winamp:")));
                // A reload starts the plugin again, so its command is there after it.
                host.Bot.ReloadPlugins();
                // Command names are stored upper-case.
                Assert.True(host.Bot.Commands.ContainsKey("WINAMP"));
            }
            finally
            {
                Leave(host, c);
            }
        }
    }
}
