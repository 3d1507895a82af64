using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Asgard3.Core;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The WebBot plugin loaded into the console program, its web service played by the web stand-in.
    /// </summary>
    [Collection("server")]
    public class WebBotTests
    {
        /// <summary>
        /// Static and private members too, since the plugin's internals are read by reflection.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly ServerFixture server;
        readonly string web = Path.Combine(Path.GetTempPath(), "webbot-" + Guid.NewGuid().ToString("N"));

        public WebBotTests(ServerFixture server)
        {
            this.server = server;
        }

        static object Get(object o, string name)
        {
            // Property first, then field. A name that is neither throws.
            return o.GetType().GetProperty(name, Any)?.GetValue(o) ?? o.GetType().GetField(name, Any).GetValue(o);
        }

        static void Click(IPlugin plugin, string item)
        {
            ((ToolStripMenuItem)Get(Get(plugin, "Menu"), "myMenu")).DropDownItems[item].PerformClick();
        }

        /// <summary>
        /// Writes the service's answer to the request "start" followed by these query pairs, encoded
        /// as the plugin encodes them; "d" (the time) is filled for each second of the next half minute.
        /// </summary>
        void Answer(string answer, string start, params string[] pairs)
        {
            // With "d", files are written for each second from one before now to 29 after, to
            // match the time the plugin sends. Without it the loop runs once. Pairs alternate name
            // and value; the value after "d" is ignored.
            for (int s = -1; s < (pairs.Contains("d") ? 30 : 0); s++)
            {
                string url = "http://webbot.test/" + start;
                for (int i = 0; i < pairs.Length; i += 2)
                    url += "&" + pairs[i] + "=" + HttpUtility.UrlEncode(pairs[i] == "d" ? DateTime.Now.AddSeconds(s).ToLongTimeString() : pairs[i + 1]);
                // The file name is the path plus the query. Example: webbot.php?f=99&u=fan&p=pw is
                // saved as that name under webbot.test.
                File.WriteAllText(Path.Combine(web, "webbot.test", start.Split('?')[0] + new Uri(url).Query), answer);
            }
        }

        [Fact]
        public void SettingsKeepTheServiceAndConnectMirrorsTheChannelAndSaysItsLines()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var log = new List<string>();
            var standIn = new Process { StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "WebStandIn.exe"), port, web))
                { UseShellExecute = false, RedirectStandardOutput = true } };
            standIn.OutputDataReceived += (s, e) => { lock (log) log.Add(e.Data); };
            Func<string, bool> logged = text => { lock (log) return log.Any(l => l != null && l.Contains(text)); };
            Action<string> waitLog = text =>
            {
                for (int i = 0; i < 300 && !logged(text); i++)
                    Thread.Sleep(50);
                lock (log) Assert.True(logged(text), text + " not in:\n" + string.Join("\n", log));
            };
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            Directory.CreateDirectory(Path.Combine(web, "webbot.test"));
            try
            {
                standIn.Start();
                standIn.BeginOutputReadLine();
                waitLog("READY");
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                using (var host = new ConsoleHost(server.Profile("webbot", channel: "WebRoom"), new[] { "WebBot.dll" }))
                using (var fan = new ChatClient(server.Profile("webfan", channel: "WebRoom")).Connect("WebRoom"))
                {
                    host.Bot.Con.Connect();
                    fan.WaitFor("Join webbot: RATS");

                    // Settings keeps them through the host; a reload from the saved profile holds them.
                    IPlugin plugin = host.Bot.Plugins.Single();
                    Type settings = plugin.GetType().Assembly.GetType("WebBot.Settings");
                    // Username, password and base URI; AutoConnect keeps its default, false.
                    object login = Activator.CreateInstance(plugin.GetType().Assembly.GetType("WebBot.WebBotSettings"), "fan", "pw", "http://webbot.test/");
                    login.GetType().GetProperty("ShowWhispers").SetValue(login, true);
                    settings.GetMethod("SaveSettings").Invoke(null, new[] { Get(plugin, "Host"), login });
                    using (var file = File.OpenRead(Path.Combine(host.Folder, "Profiles", "webbot.xml")))
                        host.Bot.Pro = (ProfileDatabase)Functions.XmlBotProfile.Deserialize(file);
                    host.Bot.ReloadPlugins();
                    plugin = host.Bot.Plugins.Single();
                    login = Get(plugin, "Login");
                    Assert.Equal(new object[] { "fan", "pw", "http://webbot.test/", false, true }, new[] { "Username", "Password", "BaseUri", "AutoConnect", "ShowWhispers" }.Select(p => Get(login, p)));

                    Func<string, string> f = id => "webbot.php?f=" + id + "&u=fan&p=pw";
                    Answer("Logged in.", f("99"));
                    Answer("", f("11"), "c", "clr channel");
                    Answer("", f("10"), "s", "127.0.0.1");
                    Answer("", f("15"), "v", Functions.BotVersion);
                    Answer("", f("2"), "d", "", "ch", "WebRoom");
                    SpinWait.SpinUntil(() => host.Bot.Con.UserList.UsersInChannel.Count == 2, 5000);
                    // One pair per user: "user1", then "name ping client 2|0 clan", with 2 for an
                    // operator.
                    Answer("", f("18"), host.Bot.Con.UserList.UsersInChannel.SelectMany((u, i) => new[] { "user" + (i + 1),
                        string.Format("{0} {1} {2} {3} {4}", u.User.Name, u.User.Ping, u.User.Client, u.User.IsOperator ? "2" : "0", u.User.Clan) }).ToArray());
                    Answer("", f("8"), "d", "", "n", "webfan", "t", "hello web");
                    Answer("", f("19"), "d", "", "n", host.Bot.Con.UniqueUserName, "t", "from the web");
                    // The chat line is form-encoded; the bot says it as "from the web".
                    Answer("from+the+web\n", "index.php?getchat=fan&p=pw");

                    Click(plugin, "Connect");
                    waitLog("webbot.php?f=99&u=fan&p=pw");
                    waitLog("webbot.php?f=2&");
                    fan.Client.EnqueueMessage("hello web");
                    waitLog("&n=webfan&t=hello+web");
                    fan.WaitFor("Talk webbot: from the web");
                    waitLog("webbot.php?f=19&");

                    Click(plugin, "Disconnect");
                    Thread.Sleep(400);
                    int requests;
                    // After Disconnect, a new chat line must add no request within a second.
                    lock (log) requests = log.Count;
                    fan.Client.EnqueueMessage("hello again");
                    Thread.Sleep(1000);
                    lock (log) Assert.Equal(requests, log.Count);

                    Click(plugin, "Unload");
                    Assert.Empty(host.Bot.Plugins);
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                if (!standIn.HasExited)
                    standIn.Kill();
                Directory.Delete(web, true);
            }
        }
    }
}
