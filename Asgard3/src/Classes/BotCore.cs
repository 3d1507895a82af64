/*
 * Shared static state and helpers for the whole bot: the list of running bots, icon lists,
 * databases and the main form, plus the code that ties profiles to bots, tabs, chat history and
 * updates. LoadProfile builds a bot, gives it a tab when its GUI setting is on, registers its
 * events, connects if configured, loads plugins and then calls SaveProfile. SaveProfile refreshes
 * the running bot from the profile before writing it. Update checks compare the local file with
 * the server copy and then either open the update window or hand the file to DownloadFile. Main
 * must be assigned first, since most methods write to it or invoke through it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using Asgard3.Data.Chat;
using Asgard3.Forms;
using Asgard3.Properties;
using Asgard3.UserControls;
using Asgard3.XML.BnlsDatabase;
using Asgard3.XML.CDKey;
using Asgard3.XML.VersionByte;
using MainForm = Asgard3.Forms.MainForm;

namespace Asgard3.Classes
{
    public static class BotCore
    {
        /// <summary>
        /// Assigned by GetVersionByte from versionbytes.xml; it stays null until a load succeeds.
        /// </summary>
        public static VersionByteList Verbytes
        {
            get;
            set;
        }

        public static bool ForceClose;
 
        public static bool CancelUpdate;

        internal static RTBControl BackendRTB = new RTBControl();
        public static Point CurrentMousePoint
        {
            get;
            set;
        }

        public static MainForm Main;
        public static bool ShowUpdates = true;
        public static bool IsFirstLoad = true;

        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();
        /// <summary>
        /// Always appends: the position is moved to the end before writing, whatever it was. The
        /// lock on the stream keeps two writers from interleaving their bytes. Encoding.ASCII turns
        /// characters outside ASCII into '?'.
        /// </summary>
        public static void ToStream(this string text, Stream stream)
        {
            lock (stream)
            {
                stream.Position = stream.Length;
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        /// <summary>
        /// Hands the whole stream to the main chat view.
        /// </summary>
        public static void ToChat(this Stream stream)
        {
            Main.Chat.UseStream(stream);
        }
        /// <summary>
        /// Passing -1 for both sizes asks Windows to trim the working set of this process as far as
        /// it can; managed memory is not freed by this.
        /// </summary>
        public static void CleanMemory()
        {
            SetProcessWorkingSetSize(GetCurrentProcess(), -1, -1);
        }
        /// <summary>
        /// Seeds the default filters only when the list is empty, so a list the user has edited is
        /// kept as it is. The list is changed in place and is not saved here.
        /// </summary>
        public static void CheckBanFilters()
        {
            List<string> list = Functions.GlobalConfig.BanFilters;
           if (list.Count != 0) return;
            list.Add("automod");
            list.Add("pingban");
            list.Add("banned");
            list.Add("lockdown");
            list.Add("protect");
            list.Add("evasion");
            list.Add("clanbanned");
            list.Add("ipbanned");
            list.Add("banevasion");
            list.Add("a");
            list.Add("p");

        }
        /// <summary>
        /// Images are added in order, so Clan0 to Clan4 take indexes 0 to 4.
        /// </summary>
        public static void SetClanIcons()
        {
            ClanIcons.Images.Clear();
            ClanIcons.ImageSize = new Size(45, 34);
            ClanIcons.Images.Add(Resources.Clan0);
            ClanIcons.Images.Add(Resources.Clan1);
            ClanIcons.Images.Add(Resources.Clan2);
            ClanIcons.Images.Add(Resources.Clan3);
            ClanIcons.Images.Add(Resources.Clan4);
        }
        public static string GetColorId(this Color color)
        {
            return Data.RTF.ColorTable.GetColorId(color);
        }
        /// <summary>
        /// The date part is dropped: {0} in the format receives the current culture's long time
        /// string, so "[{0}]" becomes something like "[14:05:09]".
        /// </summary>
        public static string GetFormat(this DateTime dateTime, string format)
        {
            return string.Format(format, dateTime.ToLongTimeString());
        }
        /// <summary>
        /// Matches by object reference, not by contents. It returns null when no bot holds this
        /// exact profile instance.
        /// </summary>
        public static Bot FindBot(ProfileDatabase p)
        {
            return Bots.Count == 0 ? null : (Bots.Find(b => b.Pro == p));
        }
        /// <summary>
        /// Compares config names ignoring case and surrounding spaces, so " Main " finds a bot
        /// whose config is "main".
        /// </summary>
        public static Bot FindBot(string configname)
        {
            return Bots.Count == 0 ? null : (Bots.Find(b => b.Pro.ConfigFile.ToLower().Trim() == configname.ToLower().Trim()));
        }
        /// <summary>
        /// Builds English text from days, hours and minutes and drops seconds. For example, 1 day 2
        /// h 0 min gives "1 day, 2 hours", 3 days 0 h 5 min gives "3 days and 5 minutes", and 2 h
        /// 30 min gives "2 hours and 30 minutes". Anything under one minute returns null.
        /// </summary>
        public static string FormatTime(TimeSpan duration)
        {
            string time = null;
            if (duration.Days > 0)
            {
                if (duration.Hours == 0)
                    time += string.Format(duration.Days == 1 ? "{0} day and " : "{0} days and ", duration.Days);
                else
                    time += string.Format(duration.Days == 1 ? "{0} day, " : "{0} days, ", duration.Days);
            }
            if (duration.Hours > 0)
            {
                if (duration.Minutes == 0)
                    time = string.Format(duration.Hours == 1 ? "{0}{1} hour" : "{0}{1} hours", time, duration.Hours);
                else
                    time = string.Format(duration.Hours == 1 ? "{0}{1} hour and " : "{0}{1} hours and ", time, duration.Hours);
            }
            if (duration.Minutes > 0)
                time = string.Format(duration.Minutes == 1 ? "{0}{1} minute" : "{0}{1} minutes", time, duration.Minutes);
            return time;
        }
        /// <summary>
        /// The first sample taken from a new performance counter is typically 0, so it is
        /// discarded; the second reading is the number of seconds since boot.
        /// </summary>
        private static TimeSpan SystemUpTime()
        {
            using (var uptime = new System.Diagnostics.PerformanceCounter("System", "System Up Time"))
            {
                uptime.NextValue();
                return TimeSpan.FromSeconds(uptime.NextValue());
            }
        }
        /// <summary>
        /// Returns null when the system has been up for less than a minute, because FormatTime
        /// does.
        /// </summary>
        public static string SystemUptime()
        {
            return FormatTime(SystemUpTime());
        }
        /// <summary>
        /// On Linux the formatted path goes to mimeopen. Otherwise explorer.exe is started from the
        /// WINDIR folder with the path exactly as given. Any failure is thrown again as a plain
        /// Exception that names the path, and the original exception is not kept.
        /// </summary>
        public static void OpenFolder(string myDocspath)
        {
            try
            {
               if (ConnectionFunctions.IsLinux()) System.Diagnostics.Process.Start("mimeopen", ConnectionFunctions.FormatDirectory(myDocspath));
               else
               {
                   System.Diagnostics.Process prc = new System.Diagnostics.Process();
                   prc.StartInfo.FileName = Environment.GetEnvironmentVariable("WINDIR") + "\\explorer.exe";
                   prc.StartInfo.Arguments = myDocspath;
                   prc.Start();
                   prc.Close();
               }
            }
            catch { throw new Exception("ERROR: OpenFolder, Information: " + myDocspath); }

        }

        /// <summary>
        /// Unlike OpenFolder, both platforms pass the path through FormatDirectory, and
        /// explorer.exe is found by name rather than under WINDIR.
        /// </summary>
        public static void OpenFile(string filepath)
        {
            try
            {
                System.Diagnostics.Process.Start(ConnectionFunctions.IsLinux() ? "mimeopen" : "explorer.exe", ConnectionFunctions.FormatDirectory(filepath));
            }
            catch { throw new Exception("ERROR: OpenFile, Information: " + filepath); }
        }
        /// <summary>
        /// On Windows the URL is started directly, so the shell's default handler opens it. On
        /// Linux it is passed to x-www-browser.
        /// </summary>
        public static void OpenWebsite(string url)
        {
            if(!ConnectionFunctions.IsLinux()) System.Diagnostics.Process.Start(url);
            else
            {
                var p = new System.Diagnostics.Process {EnableRaisingEvents = false, StartInfo = {FileName = "x-www-browser", Arguments = url}};
                p.Start();
            }
        }
        /// <summary>
        /// Blocks until the dialog closes, then returns InputResponse whichever way the dialog was
        /// dismissed.
        /// </summary>
        public static string InputBox(string prompt, string title, string defaultValue = "")
        {
            InputBoxDialog dlg = new InputBoxDialog{ FormPrompt = prompt, FormCaption = title, DefaultValue = defaultValue };
            dlg.ShowDialog();
            string value = dlg.InputResponse;
            dlg.Close();
            return value;
        }
        /// <summary>
        /// Does nothing when ShowUpdates is off. A call from a worker thread is re-run on the UI
        /// thread through Main.Invoke. A single update window is reused and is only created again
        /// if it was never made or has been disposed.
        /// </summary>
        public static void AskForUpdate()
        {
            if (!ShowUpdates) return;
            if (Main.InvokeRequired)
            {
                EmptyDelegate del = AskForUpdate;
                Main.Invoke(del);
                return;
            }
            if (_updateForm == null) _updateForm = new Forms.UpdateForm();
            if (_updateForm.IsDisposed) _updateForm = new Forms.UpdateForm();
            _updateForm.Show();
            _updateForm.Focus();
        }
        /// <summary>
        /// Returns true only when a file that is not a bot file was out of date and DownloadFile
        /// was called. An out-of-date bot file opens the update window and returns false. Any
        /// exception, such as a network error or a missing local file (FileInfo.Length throws), is
        /// logged as "No update needed" and returns false.
        /// </summary>
        public static bool CheckForUpdate(UpdateItem i)
        {
            try
            {
                // Accepts a server certificate only when there are no SSL policy errors. The same
                // callback is added globally and also set on the request.
                RemoteCertificateValidationCallback validationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                ServicePointManager.ServerCertificateValidationCallback += validationCallback;
                // This setting is process-wide, so every later request in the process uses TLS
                // 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var lastWrite = File.GetLastWriteTime(i.FilePath);
                var localFile = new FileInfo(i.FilePath);
                var request = (HttpWebRequest)WebRequest.Create(i.FileURL);
                request.ServerCertificateValidationCallback = validationCallback;
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // An update is assumed when the sizes differ or when the server copy is at
                    // least as new as the local file. For example, with equal sizes and a server
                    // time equal to or later than the local write time, the file is still updated.
                    if (response.ContentLength != localFile.Length || response.LastModified.CompareTo(lastWrite) >= 0)
                    {
                        Main.AddText(Main.UpdateRTF, Color.Coral, "Update needed for: " + i.FilePath);
                        if (i.Type == UpdateType.Bot)
                        {
                            AskForUpdate();
                            return false;
                        }
                        if (i.Type != UpdateType.Bot)
                        {
                            DownloadFile(i);
                            return true;
                        }
                    }
                    else
                    {
                        Main.AddText(Main.UpdateRTF, Color.Blue, "No update needed for: " + i.FilePath);

                    }
                    return false;
                }
            }
            catch
            {
                Main.AddText(Main.UpdateRTF,Color.Blue,"No update needed for: "+i.FilePath);
                return false;
            }
        }

        /// <summary>
        /// Only WebException is caught. A failed plugin download opens the update window, and any
        /// other failed download is logged in red with its path, URL and error source. Errors from
        /// the copy or delete propagate to the caller.
        /// </summary>
        public static void DownloadFile(UpdateItem i)
        {
            RemoteCertificateValidationCallback validationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.ServerCertificateValidationCallback += validationCallback;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Main.AddText(Main.UpdateRTF, Color.Green, "Downloading " + i.FilePath);
            try
            {
                // The download goes beside the file, which it replaces only once it has arrived.
                MyWeb.DownloadFile(i.FileURL, i.FilePath + ".download");
                File.Copy(i.FilePath + ".download", i.FilePath, true);
                File.Delete(i.FilePath + ".download");
            }
            catch (WebException err)
            {
                if (i.Type == UpdateType.Plugin)
                {
                    AskForUpdate();
                }
                else
                {
                    Main.AddText(Main.UpdateRTF, Color.Red, i.FilePath + " " + i.FileURL + " " + err.Source);
                }
            }
        }
        /// <summary>
        /// If no bot uses this profile object, the profile is only written. Otherwise the running
        /// bot is brought in line with it first: server, plugins, channel and chat data, and the
        /// main form. When the GUI setting is on, its tab title is rebuilt, either as user@server
        /// or through the bot's own formatting.
        /// </summary>
        public static void SaveProfile(ProfileDatabase p)
        {
            Bot bot = FindBot(p);
            if (bot == null)
            {
                Functions.SaveProfile(p);
                return;
            }
            bot.ServerMatch();
            bot.LoadPlugins();
            bot.Channel.RegenerateData();
            bot.Chat.RegenerateData();
            Main.RegenData(p);
            if (bot.Pro.BotSettings.GUI)
            {
                if(Functions.GlobalConfig.DisplayNameAndServerForProfile)
                {
                    bot.MyTabPage.Text = p.ConnectionSettings.username + "@" + p.ConnectionSettings.bnet_server;
                }
                else
                {
                    bot.MyTabPage.Text = bot.FormatUserName(bot.Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Normal);
                }

            }
            Functions.SaveProfile(p);

        }

        /// <summary>
        /// Overwrites the history file with one line per chat item: the Id name, the time in ticks,
        /// then the args, all split by '╞'. For example, UserTalk at ticks T with args [Color.Blue,
        /// "hi"] gives "UserTalk╞T╞Blue╞hi". Args that are neither a Color nor a string write
        /// nothing but keep their separator.
        /// </summary>
        public static void SaveChatHistory(Bot bot)
        {
            using (var sw = new StreamWriter(bot.HistoryFile))
            {
                foreach (var chatItem in bot.Chat)
                {
                    sw.Write(chatItem.Id.ToString() + "╞");
                    sw.Write(string.Format("{0}╞", chatItem.Time.Ticks));
                    for (int j = 0; j != chatItem.Args.Length; j++)
                    {
                        object arg = chatItem.Args[j];
                        if (arg is Color)
                        {
                            var c = arg as Color?;
                            sw.Write(c.Value.Name ?? "");
                        }
                        if (arg is string)
                        {
                            var c = arg as string;
                            sw.Write(c ?? "");
                        }
                        if (j != chatItem.Args.Length - 1)
                        {
                            sw.Write("╞");
                        }
                    }
                    sw.Write(Environment.NewLine);
                }
            }

        }

        /// <summary>
        /// Reads the lines written by SaveChatHistory back into the bot's chat. Blank lines, lines
        /// without '╞' and lines with two or fewer fields are skipped. A missing file throws when
        /// the reader is opened, and an unknown Id name makes Enum.Parse throw, which stops the
        /// load.
        /// </summary>
        public static void LoadChatHistory(Bot bot)
        {
            using (var sr = new StreamReader(bot.HistoryFile))
            {
                do
                {
                    string line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line)  || !line.Contains("╞")) continue;
                    var split = line.Split('╞');
                    if (split.Length <= 2) continue;
                    var args = new object[split.Length - 2];

                    var chatEntry = new ChatItem();
                    for (int i = 0; i != split.Length; i++)
                    {
                        chatEntry.ShallLog = false;
                        chatEntry.Instance = bot;
                        if (i == 0)
                        {
                            chatEntry.Id = (ChatItemId)Enum.Parse(typeof(ChatItemId), split[i]);
                        }
                        else if (i == 1)
                        {
                            long ticks;
                            // Ticks that fail to parse stay 0, which gives DateTime.MinValue.
                            long.TryParse(split[i], out ticks);
                            chatEntry.Time = new DateTime(ticks);
                        }
                        else if (i > 1)
                        {
                            // Args are read by position and assumed to alternate colour and text:
                            // field 2 becomes args[0] as a Color by name, field 3 becomes args[1]
                            // as a string, and so on.
                            if (i % 2 == 0)
                            {
                                args[i - 2] = Color.FromName(split[i]);
                            }
                            else if (String.IsNullOrEmpty(split[i]))
                                args[i - 2] = "";
                            else
                                args[i - 2] = split[i];
                        }
                    }
                    chatEntry.Args = args;
                    bot.Chat.AddDirect(chatEntry);
                }
                while (!sr.EndOfStream);
            }
            // A marker line is added after the loaded items so the user can see where history ends
            // and live chat begins.
            bot.Chat.AddDirect(new ChatItem {Time = DateTime.Now, Id = ChatItemId.InternalMessage, Instance = bot, Args = new object[] { Color.OrangeRed, "^^^ Chat History Above ^^^" }});

        }

        /// <summary>
        /// The image order must follow TabColors (Red 0, Green 1, Blue 2, Yellow 3, Black 4),
        /// because SetTabColor uses the enum value as ImageIndex.
        /// </summary>
        public static void SetTabIcons()
        {
            TabIcons.Images.Clear();
            TabIcons.ImageSize = new Size(16, 16);
            TabIcons.Images.Add(Resources.red);
            TabIcons.Images.Add(Resources.green);
            TabIcons.Images.Add(Resources.blue);
            TabIcons.Images.Add(Resources.yellow);
            TabIcons.Images.Add(Resources.black);

        }
        /// <summary>
        /// A null profile is ignored. The bot is added to Bots before SaveProfile runs, so
        /// SaveProfile finds it and refreshes it. A new tab starts red. Plugins are loaded here,
        /// and SaveProfile loads them again.
        /// </summary>
        public static void LoadProfile(ProfileDatabase db)
        {
            if (db != null)
            {
                var bot = new Bot(db);
                Bots.Add(bot);
                if (db.BotSettings.GUI)
                {
                    var tab = new TabPageEx(bot);
                    SetTabColor(tab,TabColors.Red);
                    bot.MyTabPage = tab;
                    Main.Tab.TabPages.Add(tab);
                }
                Main.RegisterEventsForBot(bot);
                bot.ServerMatch();
                db.IsLoaded = true;
                if (db.BotSettings.AutoConnect)
                {
                    bot.Con.Connect();
                }
                bot.LoadPlugins();
                SaveProfile(db);
            }
        }
        /// <summary>
        /// Builds a fresh tab for the bot, green if its connection is up and red if not.
        /// </summary>
        public static void ShowTab(Bot bot)
        {
            var tab = new TabPageEx(bot);
            SetTabColor(tab, bot.Con.IsConnected ? TabColors.Green : TabColors.Red);
            bot.MyTabPage = tab;
            Main.Tab.TabPages.Add(tab);
        }
        /// <summary>
        /// The tab is removed, disposed and cleared from the bot, so a later ShowTab builds a new
        /// one.
        /// </summary>
        public static void HideTab(Bot bot)
        {
            Main.Tab.TabPages.Remove(bot.MyTabPage);
            bot.MyTabPage.Dispose();
            bot.MyTabPage = null;
        }
        /// <summary>
        /// First tries to delete leftover DLLs in the temp folder and then the folder itself,
        /// ignoring any error such as a missing or non-empty folder. Each plugin update item is
        /// then downloaded if its file is missing, or checked if it exists. Errors are swallowed
        /// one item at a time, so one failure does not stop the rest.
        /// </summary>
        public static void CheckPlugins()
        {
            try
            {
                string[] files = Directory.GetFiles("temp", "*.dll");
                foreach (string file in files)
                {
                    File.Delete(ConnectionFunctions.FormatDirectory(file));
                }
                Directory.Delete("Temp");
            }
            catch
            {
            }
            List<UpdateItem> items = PluginFunctions.UpdatePlugins(ConnectionFunctions.FormatDirectory(Environment.CurrentDirectory + "\\Plugins"));


            foreach (UpdateItem i in items)
            {
                try
                {
                    if (!(File.Exists(i.FilePath)))
                    {
                        DownloadFile(i);
                        continue;
                    }
                    CheckForUpdate(i);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets the tab icon from the enum value, running on the tab's UI thread when called from
        /// another thread. The assignment is skipped when the tab already shows that colour.
        /// </summary>
        public static void SetTabColor(TabPage tp, TabColors tc)
        {
            if (tp.InvokeRequired)
            {
                tp.Invoke(new MethodInvoker(() =>
                {
                    if (tp.ImageIndex == (int)tc) return ;
                    tp.ImageIndex = (int)tc;
                }));
                return;
            }
            if (tp.ImageIndex == (int)tc) return;
            tp.ImageIndex = (int)tc;
        }

        /// <summary>
        /// Does nothing when ConfigFile is null. Otherwise the profile is re-read from
        /// Profiles\&lt;ConfigFile&gt;.xml and the new object takes the old one's place in
        /// Functions.Profiles, keeping its ConfigFile and IsLoaded. The running bot and its
        /// connection are pointed at it, and it is saved. Errors from reading the file propagate.
        /// </summary>
        public static void ReloadProfile(ProfileDatabase profileDatabase)
        {
            if (profileDatabase.ConfigFile != null)
            {
                string filepath = ConnectionFunctions.FormatDirectory("Profiles\\" + profileDatabase.ConfigFile + ".xml");
                var newProfile = LoadXml<ProfileDatabase>(new UpdateItem { FilePath = filepath });
                var oldProfile = Functions.FindProfile(profileDatabase.ConfigFile);
                // Looked up before bot.Pro is reassigned, because FindBot matches on the old
                // profile's reference.
                Bot bot = FindBot(profileDatabase);
                if (newProfile != null)
                {
                    newProfile.ConfigFile = profileDatabase.ConfigFile;
                    newProfile.IsLoaded = oldProfile.IsLoaded;
                    int index = Functions.Profiles.IndexOf(oldProfile);
                    Functions.Profiles[index] = newProfile;
                }
                if (bot != null && newProfile != null)
                {
                    bot.Pro = newProfile;
                    if (bot.Con != null)
                        bot.Con.Settings = newProfile.ConnectionSettings;
                }
                SaveProfile(newProfile);
            }
        }
        /// <summary>
        /// Only FilePath is used. It throws if the file is missing or its XML does not match T.
        /// </summary>
        public static T LoadXml<T>(UpdateItem i)
        {
            var x = new XmlSerializer(typeof(T));
            using (var reader = new StreamReader(i.FilePath))
            {
                return (T)x.Deserialize(reader);
            }
        }
        /// <summary>
        /// Overwrites the file at FilePath with the serialized object.
        /// </summary>
        public static void SaveXml<T>(UpdateItem i, T obj)
        {
            var x = new XmlSerializer(typeof(T));
            using (var writer = new StreamWriter(i.FilePath))
            {
                x.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// One entry for each loaded profile. FindBot searches this list.
        /// </summary>
        public static List<Bot> Bots = new List<Bot>();
        public static BnlsDatabase BnlsServers = new BnlsDatabase();
        public static CDKeyDatabase CdKeys = new CDKeyDatabase();
        /// <summary>
        /// Shared by every DownloadFile call. A WebClient can run only one operation at a time.
        /// </summary>
        public static WebClient MyWeb = new WebClient();
        /// <summary>
        /// The one update window reused by AskForUpdate.
        /// </summary>
        private static UpdateForm _updateForm;
        public static ProfileManagerForm ProfileManager;
        public static GlobalSettingsForm GlobalSettings;
        public static bool IsDownloading;
        public static ImageList ClanIcons = new ImageList();
        public static ImageList TabIcons = new ImageList();
        /// <summary>
        /// Used by AskForUpdate to invoke itself on the UI thread.
        /// </summary>
        public delegate void EmptyDelegate();
        /// <summary>
        /// Makes sure versionbytes.xml is present and current, downloading it if missing and
        /// checking it if present, and shows a message when a download happened. It then loads the
        /// list and returns the entry whose client starts with the game code. Any exception,
        /// including a client shorter than four characters, sets version to null and returns false.
        /// </summary>
        public static bool GetVersionByte(string game, ref VersionByteItem version)
        {
            UpdateItem verbytes = new UpdateItem
            {
                FilePath = "versionbytes.xml",
                FileURL = "http://www.updates.example/downloads/asgard2/Hashes/verbytes.xml",
                Type = UpdateType.Other
            };
            if (File.Exists(verbytes.FilePath))
            {
                if (CheckForUpdate(verbytes))
                    MessageBox.Show(Resources.DownloadingVersionByteFile);
            }
            else
            {
                DownloadFile(verbytes);
                MessageBox.Show(Resources.DownloadingVersionByteFile);
            }
            try
            {
                Verbytes = LoadXml<VersionByteList>(verbytes);
                // Matches on the first four characters of client, ignoring case; for example, game
                // "abcd" matches client "ABCDxyz".
                version = Verbytes.Bytes.Find(i => i.client.Substring(0,4).ToLower() == game.ToLower());
                return version != null;
            }
            catch
            {
                version = null;
                return false;
            }
        }
    }
    /// <summary>
    /// Values double as ImageIndex in TabIcons, so this order must match SetTabIcons.
    /// </summary>
    public enum TabColors { Red, Green, Blue,Yellow,Black}
}
