using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.XML;
using Asgard3.Forms;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// Update checks through the web stand-in (stubs/WebStandIn), each in a scratch folder: the console
    /// program's /hashes as a process pointed at it by http_proxy, the window's checks in this process
    /// through WebRequest.DefaultWebProxy. Each manifest lists a file missing here, one whose CRC32
    /// differs (older here) and one up to date. The window needs a display (xvfb-run).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The window's checks read updatehashes.xml and updatefiles.xml from here.
        /// </summary>
        private const string Site = "http://www.jalrorex.example/downloads/asgard3/";
        /// <summary>
        /// Four levels up from the test output folder.
        /// </summary>
        private static readonly string Bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin");
        /// <summary>
        /// Kept copies carry this write time. A file that still has it was never rewritten.
        /// </summary>
        private static readonly DateTime Old = new DateTime(2020, 1, 1);
        // name, content, CRC32 of the content
        private static readonly Tuple<string, string, uint>[] Files =
        {
            Tuple.Create("missing", "fresh\n", 4223870914u), Tuple.Create("changed", "new\n", 873091272u), Tuple.Create("same", "same\n", 1134220267u)
        };

        // A file listed in a folder missing here.
        private const string NewFolder = "<File><FilePath>Hashes\\W3XP\\new.bin</FilePath><FileURL>http://files.example/new.bin</FileURL><Type>Other</Type><Crc32>4223870914</Crc32></File>";

        private readonly string _oldDir = Environment.CurrentDirectory;
        private readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// xUnit makes an instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "asgard3-updates-" + Guid.NewGuid().ToString("N"));
        private readonly string _web;
        private readonly int _port;
        private readonly Process _standIn;
        private readonly List<string> _log = new List<string>();
        private MainForm _form;

        public UpdateTests()
        {
            _web = _dir + "-web";
            Directory.CreateDirectory(Path.Combine(_dir, "Icons"));
            Directory.CreateDirectory(Path.Combine(_dir, "Plugins"));
            Directory.CreateDirectory(_web);
            // The window runs with _dir as the current directory and reads its icon file from
            // there.
            File.Copy(Path.Combine(Bin, "Icons", "icons.bni"), Path.Combine(_dir, "Icons", "icons.bni"));
            // Port 0 lets the system choose a free port. The listener is stopped so WebStandIn can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _standIn = new Process { StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Bin, "WebStandIn.exe"), _port, _web))
                { UseShellExecute = false, RedirectStandardOutput = true } };
            // Data is null when the stream ends; Requests skips null lines.
            _standIn.OutputDataReceived += (s, e) => { lock (_log) _log.Add(e.Data); };
            _standIn.Start();
            _standIn.BeginOutputReadLine();
            // Every request check counts log lines; READY is the first one expected, within ten
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => Requests("READY") == 1, 10000), "the stand-in starts");
            // Routes this process's WebRequests, the window's checks, through WebStandIn. Dispose
            // restores the old proxy.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", _port);
            Environment.CurrentDirectory = _dir;
        }

        public void Dispose()
        {
            // Every other open form, such as an update question or a dialog, is closed before the
            // main window.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != _form).ToList())
                form.Close();
            if (_form != null)
            {
                BotCore.ForceClose = true;
                _form.Close();
                _form.Dispose();
            }
            // Profiles is static, so it is emptied for the next test.
            Functions.Profiles.Clear();
            WebRequest.DefaultWebProxy = _oldProxy;
            Environment.CurrentDirectory = _oldDir;
            // Killed before the folders are deleted, so it no longer serves from them.
            _standIn.Kill();
            _standIn.WaitForExit(5000);
            Directory.Delete(_dir, true);
            Directory.Delete(_web, true);
        }

        /// <summary>
        /// Runs the message loop until the condition holds (fifteen seconds at most).
        /// </summary>
        private static void Pump(Func<bool> done, string what)
        {
            // 600 rounds of 25 ms are fifteen seconds. DoEvents lets the window's work on this
            // thread run while waiting.
            for (int i = 0; i < 600 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            Assert.True(done(), what);
        }

        private int Requests(string text)
        {
            // Substring count: "changed.bin" counts every logged request naming it, whatever the
            // host or method.
            lock (_log) return _log.Count(l => l != null && l.Contains(text));
        }

        private void Serve(string url, string content, DateTime? time = null)
        {
            var uri = new Uri(url);
            string file = Path.Combine(_web, uri.Host, uri.AbsolutePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            // Served files default to now, so they are newer than kept copies.
            File.SetLastWriteTime(file, time ?? DateTime.Now);
        }

        private string Local(string path)
        {
            return Path.Combine(_dir, path);
        }

        private void Keep(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Local(path)));
            File.WriteAllText(Local(path), content);
            File.SetLastWriteTime(Local(path), Old);
        }

        /// <summary>
        /// Serves a manifest of the three files under folder (and any extra entries) and keeps here
        /// the changed one's older copy and the up-to-date one.
        /// </summary>
        private void Manifest(string url, string folder, string extra = "")
        {
            var xml = new StringBuilder("<UpdateItemDatabase><Files>");
            foreach (var f in Files)
            {
                Serve("http://files.example/" + folder + f.Item1 + ".bin", f.Item2);
                // FilePath takes backslashes and the URL forward slashes. Example: "Hashes/STAR/"
                // and "missing" give Hashes\STAR\missing.bin.
                xml.AppendFormat("<File><FilePath>{0}</FilePath><FileURL>http://files.example/{1}</FileURL><Type>Other</Type><Crc32>{2}</Crc32></File>",
                    (folder + f.Item1 + ".bin").Replace('/', '\\'), folder + f.Item1 + ".bin", f.Item3);
            }
            Serve(url, xml + extra + "</Files></UpdateItemDatabase>");
            // missing.bin is never kept here. The changed copy's content differs from the listed
            // CRC32.
            Keep(folder + "changed.bin", "old\n");
            Keep(folder + "same.bin", "same\n");
        }

        private void AssertFetched(string folder)
        {
            Assert.Equal("fresh\n", File.ReadAllText(Local(folder + "missing.bin")));
            Assert.Equal("new\n", File.ReadAllText(Local(folder + "changed.bin")));
            // An unchanged write time plus no request naming same.bin shows that a CRC match alone
            // skips the file.
            Assert.Equal(Old, File.GetLastWriteTime(Local(folder + "same.bin")));
            // Exactly one GET: the missing file is not fetched twice.
            Assert.Equal(1, Requests("GET http://files.example/" + folder + "missing.bin"));
            Assert.Equal(0, Requests(folder + "same.bin"));
        }

        private void Start(string[] args)
        {
            _form = new MainForm(args);
            _form.Show();
            // BotCore.Main points at the window once it has started.
            Pump(() => BotCore.Main == _form, "the window starts");
        }

        private bool Shown(string text)
        {
            return _form.UpdateRTF.ToList().Any(c => c.Args.OfType<string>().Any(s => s.Contains(text)));
        }

        private void Click(string item)
        {
            // Single throws if the item is missing or appears in more than one menu.
            _form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).Single(i => i.Text == item).PerformClick();
        }

        [Fact]
        public void ConsoleHashesCommandFetchesTheMissingAndChangedFilesOnly()
        {
            Serve("http://files.example/new.bin", "fresh\n");
            Manifest("http://updates.example/downloads/asgard3/updatehashes.xml", "Hashes/STAR/", NewFolder);
            // A cached server list that must survive the failed download.
            const string servers = "[{\"address\":\"cached.example\"}]";
            File.WriteAllText(Local("bnetdocs_servers.json"), servers);
            var cli = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Asgard3CLI.exe") + "\"")
                { WorkingDirectory = _dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            cli.StartInfo.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + _port;
            // MONO_IOMAP=all lets the manifest's backslash paths resolve under Mono.
            cli.StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Reading output keeps the child from blocking on a full pipe.
            cli.OutputDataReceived += (s, e) => { };
            try
            {
                cli.Start();
                cli.BeginOutputReadLine();
                cli.StandardInput.WriteLine("/hashes");
                // changed.bin is requested twice, once checked and once fetched.
                Pump(() => Requests("changed.bin") == 2 && Requests("new.bin") == 1, "the changed file is checked and fetched, the new one asked for");
                Thread.Sleep(300);
                cli.StandardInput.WriteLine("/quit");
                Assert.True(cli.WaitForExit(10000), "/quit ends the program");
            }
            finally
            {
                // A child still running would keep serving nothing but could hold files in _dir.
                if (!cli.HasExited)
                    cli.Kill();
            }
            AssertFetched("Hashes/STAR/");
            Assert.Equal("fresh\n", File.ReadAllText(Local("Hashes/W3XP/new.bin")));
            Assert.Equal(1, Requests("GET http://updates.example/downloads/asgard3/updatehashes.xml"));
            // The server list download (https, refused here) leaves the cached list alone and is not retried.
            Assert.Equal(servers, File.ReadAllText(Local("bnetdocs_servers.json")));
            // One CONNECT only: the failed https download is not retried.
            Assert.Equal(1, Requests("CONNECT bnetdocs.org:443"));
            // A download that fails keeps the copy it was to replace.
            Keep("kept.bin", "old\n");
            // gone.bin is never served, so this download fails.
            Asgard3_CLI.BotCore.DownloadFile(new UpdateItem { FilePath = "kept.bin", FileURL = "http://files.example/gone.bin" });
            Assert.Equal("old\n", File.ReadAllText(Local("kept.bin")));
        }

        [Fact]
        public void FeaturesMenuChecksFetchTheMissingAndChangedFilesOnly()
        {
            Serve("http://files.example/new.bin", "fresh\n");
            Manifest(Site + "updatehashes.xml", "Hashes/STAR/", NewFolder);
            Manifest(Site + "updatefiles.xml", "Files/");
            // Plugins: one kept here under another name (its own is missing), one the host has grown, one up to date.
            string plugins = Path.Combine(Bin, "Plugins");
            // ExamplePlugin is kept as Example.dll, so its own name is missing and gets fetched.
            File.Copy(Path.Combine(plugins, "ExamplePlugin.dll"), Local("Plugins/Example.dll"));
            File.Copy(Path.Combine(plugins, "GatewayConnector.dll"), Local("Plugins/GatewayConnector.dll"));
            File.Copy(Path.Combine(plugins, "SimpleQueueSystem.dll"), Local("Plugins/SimpleQueueSystem.dll"));
            File.Copy(Path.Combine(plugins, "Winamp.dll"), Local("Plugins/Winamp.dll"));
            // Winamp is served under /downloads/, a path the other plugins do not use.
            Serve("http://downloads.example/downloads/asgard3/plugins/Winamp.dll", "winamp");
            foreach (string dll in Directory.GetFiles(Local("Plugins")))
                File.SetLastWriteTime(dll, Old);
            Serve("http://downloads.example/asgard3/plugins/ExamplePlugin.dll", "example");
            Serve("http://downloads.example/asgard3/plugins/GatewayConnector.dll", "grown");
            // Served size grows to 5 + 50000 = 50005 bytes, the length checked after the plugin
            // check.
            File.AppendAllText(Path.Combine(_web, "downloads.example/asgard3/plugins/GatewayConnector.dll"), new string('x', 50000));
            string queue = Path.Combine(_web, "www.pluginhost.example/downloads/asgard3/plugins/SimpleQueueSystem.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(queue));
            File.Copy(Path.Combine(plugins, "SimpleQueueSystem.dll"), queue);
            // Served copy dated a year before the kept one, so the kept copy stays. Only the check
            // itself names it in the log.
            File.SetLastWriteTime(queue, Old.AddYears(-1));
            // /noupdates keeps the startup check from running before the menu clicks.
            Start(new[] {"/noupdates"});

            Click("Check For Hash Updates");
            Pump(() => Shown("Hash check complete!") && !BotCore.IsDownloading, "the hash check ends");
            AssertFetched("Hashes/STAR/");
            Assert.Equal("fresh\n", File.ReadAllText(Local("Hashes/W3XP/new.bin")));
            Assert.Same(_form.UpdateTab, _form.Tab.SelectedTab);
            Assert.True(Shown("Downloading Hashes/STAR/missing.bin") && Shown("Update needed for: Hashes/STAR/changed.bin"));

            Click("Check For Bot Updates");
            Pump(() => Shown("File check complete!") && !BotCore.IsDownloading, "the bot check ends");
            AssertFetched("Files/");

            // The plugin check is asserted without pumping, so it has ended by the time the click
            // returns.
            Click("Check For Plugin Updates");
            Assert.Equal("example", File.ReadAllText(Local("Plugins/ExamplePlugin.dll")));
            Assert.Equal(50005, new FileInfo(Local("Plugins/GatewayConnector.dll")).Length);
            Assert.Equal(Old, File.GetLastWriteTime(Local("Plugins/SimpleQueueSystem.dll")));
            Assert.Equal(1, Requests("SimpleQueueSystem.dll"));
            Assert.Equal("winamp", File.ReadAllText(Local("Plugins/Winamp.dll")));

            // A download that fails keeps the copy it was to replace.
            BotCore.DownloadFile(new UpdateItem {FilePath = "Files\\same.bin", FileURL = "http://files.example/Files/gone.bin", Type = UpdateType.Other});
            Assert.Equal("same\n", File.ReadAllText(Local("Files/same.bin")));
            // A listed file that another program holds open is still checked.
            using (File.OpenRead(Local("Files/same.bin")))
            {
                Click("Check For Bot Updates");
                // Two "complete" lines, the earlier bot check's and this one's.
                Pump(() => _form.UpdateRTF.ToList().Count(c => c.Args.OfType<string>().Any(s => s.Contains("File check complete!"))) == 2, "the check with a file held open ends");
            }
        }

        [Fact]
        public void StartupAndPeriodicChecksFetchTheBotFilesAndAskBeforeTheBotsOwn()
        {
            // The bot's own files (UpdateType.Bot) are not fetched: UpdateForm asks first.
            Serve("http://files.example/Files/core.bin", "new\n");
            Keep("Files/core.bin", "old\n");
            Manifest(Site + "updatefiles.xml", "Files/",
                "<File><FilePath>Files\\core.bin</FilePath><FileURL>http://files.example/Files/core.bin</FileURL><Type>Bot</Type><Crc32>873091272</Crc32></File>");
            // Without /noupdates the startup check runs.
            Start(null);
            Pump(() => Shown("File check complete!") && !BotCore.IsDownloading, "the startup check ends");
            AssertFetched("Files/");
            Assert.Equal("old\n", File.ReadAllText(Local("Files/core.bin")));
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is UpdateForm);

            // The periodic check runs once CheckForUpdateTime minutes (timer ticks) have passed.
            Functions.GlobalConfig.CheckForUpdateTime = 1;
            // The private timer handler is called directly instead of waiting on the timer.
            MethodInfo tick = typeof(MainForm).GetMethod("TrmMainTick", BindingFlags.NonPublic | BindingFlags.Instance);
            tick.Invoke(_form, new object[] {null, EventArgs.Empty});
            Thread.Sleep(300);
            // After one tick only the startup request is logged; the second tick brings the
            // periodic check.
            Assert.Equal(1, Requests(Site + "updatefiles.xml"));
            tick.Invoke(_form, new object[] {null, EventArgs.Empty});
            Pump(() => Requests(Site + "updatefiles.xml") == 2 && !BotCore.IsDownloading, "the periodic check runs");

            // Not Now closes the question until the next check from the menu, which asks again.
            Application.OpenForms.OfType<UpdateForm>().Single().CancelButton.PerformClick();
            Click("Check For Bot Updates");
            Pump(() => Application.OpenForms.OfType<UpdateForm>().Any() && !BotCore.IsDownloading, "the bot check from the menu asks again");
        }

        /// <summary>
        /// Does what the modal window the action opens needs (a message box, an input box), then
        /// closes it.
        /// </summary>
        private static void Answering(Action action, Action<Form> answer)
        {
            // A Windows Forms timer ticks on this thread inside the modal dialog's own loop. That
            // is how the answer runs while action() is still blocked.
            var timer = new System.Windows.Forms.Timer {Interval = 100};
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                // The timer keeps ticking until a modal form appears.
                if (dialog == null) return;
                timer.Stop();
                answer(dialog);
                dialog.Close();
            };
            timer.Start();
            action();
            timer.Dispose();
        }

        [Fact]
        public void VersionByteGetFillsTheBoxFromTheServedFileAndConvertReadsHex()
        {
            Serve("http://www.updates.example/downloads/asgard2/Hashes/verbytes.xml",
                "<versionbytes><item><client>W2BN</client><versionbyte>79</versionbyte></item><item><client>STAR</client><versionbyte>211</versionbyte></item></versionbytes>");
            Directory.CreateDirectory(Local("Profiles"));
            // One saved profile, so the manager lists a single entry.
            Functions.SaveProfile(new ProfileDatabase {ConfigFile = "verbytes"});
            Start(new[] {"/noupdates"});
            var manager = new ProfileManagerForm();
            manager.Show();
            Func<string, Control> find = name => manager.Controls.Find(name, true).Single();
            var list = (ListView)find("grt_lv_Main");
            Pump(() => list.Items.Count == 1, "the profile is listed");
            list.Items[0].Selected = true;
            // Opens the selected profile as a double click would.
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] {new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0)});
            ((ComboBox)find("cmbGame")).SelectedItem = "STAR";
            Control box = find("txtVersionByte");

            // The help button fetches the list; its dialog is closed unanswered.
            Answering(((Button)find("btnHelpVersionByte")).PerformClick, dialog => { });
            Assert.Equal("211", box.Text);
            Assert.Equal(1, Requests("GET http://www.updates.example/downloads/asgard2/Hashes/verbytes.xml"));
            Assert.True(File.Exists(Local("versionbytes.xml")));

            Answering(((Button)find("button3")).PerformClick, dialog =>
            {
                // Hex 0x4F is 4 × 16 + 15 = 79, the value the box must then show.
                dialog.Controls.OfType<TextBox>().Single().Text = "0x4F";
                dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            });
            Assert.Equal("79", box.Text);
            manager.Close();
        }
    }
}
