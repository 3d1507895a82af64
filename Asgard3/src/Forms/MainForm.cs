/*
 * Runs the main window for a multi-profile chat bot: a Console tab, an Updates tab and one tab per
 * loaded bot profile, which share the Chat, Whisper and Lists controls. MainFormShown builds the
 * window: it loads the global config, creates the working folders, loads profiles and wires the
 * timers, and only then sets IsLoaded. Selecting a tab calls the matching TabViews entry, which
 * clears the lists, rebinds Chat to the right ChatDocument and swaps the profile menu into the
 * menu strip. Public methods marshal to the UI thread with Invoke, so bot threads can call them.
 * Three timers drive background work: status refresh every 2 s, one bot per 1.5 s for Connect All,
 * and a minute counter for periodic update checks. Text typed into the input box is split into
 * pieces of at most 210 characters and queued on the selected bot's connection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using Asgard3.Data.Chat;
using Asgard3.Data.RTF;
using Asgard3.IO;
using Asgard3.Properties;
using Asgard3.UserControls;

namespace Asgard3.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Signature of the values held in InternalCommands, each taking one string argument.
        /// </summary>
        public delegate void InternalCommand(string value);

        /// <summary>
        /// Chooses what TrmAutoTick does to each bot as it walks BotCore.Bots; a menu handler sets
        /// it before starting _autoTimer.
        /// </summary>
        private enum EnumAuto
        {
            Connect,
            Disconnect
        }

        public Dictionary<string, InternalCommand> InternalCommands { get; set; }
        /// <summary>
        /// The profile tab whose bot was last shown. ViewBattleNetProfileTab compares against it to
        /// skip a reload, and the Console and Updates views deselect its bot and reset it to null.
        /// </summary>
        public TabPageEx LastActive { get; set; }
        /// <summary>
        /// Command-line arguments. Any non-empty array makes DoInternetRelated skip the startup bot
        /// update check.
        /// </summary>
        public string[] Args { get; set; }
        /// <summary>
        /// Created once in MainFormShown and kept here so the toggle and update handlers can remove
        /// the page and insert it again.
        /// </summary>
        public TabPageEx ConsoleTab { get; set; }
        public TabPageEx UpdateTab { get; set; }
        /// <summary>
        /// Maps each page type to the method that loads its view. It is filled in MainFormShown,
        /// and the selection handlers use it only after IsLoaded is set.
        /// </summary>
        public Dictionary<TabPageExPageType, HandleTabView> TabViews { get; set; }
        public DateTime LastConsoleProfileGen { get; set; }
        public delegate void HandleTabView(TabPageEx tab);
        /// <summary>
        /// Only the second constructor sets this. UpdateStatusBar compares its Day (day of month)
        /// with the current one to detect a new day.
        /// </summary>
        public DateTime CurrentDay { get; set; }
        /// <summary>
        /// Backing documents for the Console and Updates tabs. Chat shows one of them through
        /// UseData, and IsSelected marks which one is on screen.
        /// </summary>
        public ChatDocument ConsoleRTF = new ChatDocument();
        public ChatDocument UpdateRTF = new ChatDocument();
        /// <summary>
        /// Set in MainFormShown to tick every 2000 ms into StatusBarTimerTick, which refreshes the
        /// status labels and counts toward a forced GC.
        /// </summary>
        public Timer StatusBarTimer = new Timer();

        /// <summary>
        /// Set to 1500 ms in MainFormShown and started by Connect All. Each tick handles one bot,
        /// so connects are staggered instead of all firing at once.
        /// </summary>
        private readonly Timer _autoTimer = new Timer();
        /// <summary>
        /// Only the Tab setter takes this lock; the getter and all other uses of tabControl1 read
        /// the field without it.
        /// </summary>
        private readonly object _objLockTab = new object();

        /// <summary>
        /// Leaves Args null, so the startup update check is allowed. CurrentDay keeps its default
        /// value until the first status refresh sees a different day.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            FormClosing += frmMain_FormClosing;
            Shown += MainFormShown;
            Text = Functions.BotVersion;
        }

        /// <summary>
        /// Args is stored before InitializeComponent, and CurrentDay starts at the moment of
        /// construction, so the first status refresh sees the same day.
        /// </summary>
        public MainForm(string[] args)
        {
            Args = args;
            InitializeComponent();
            FormClosing += frmMain_FormClosing;
            Shown += MainFormShown;
            Text = Functions.BotVersion;
            CurrentDay = DateTime.Now;
        } 

        public sealed override string Text { get => base.Text;
            set => base.Text = value;
        }

        /// <summary>
        /// Exposes the designer's tab control. Replacing it swaps only this field, not the control
        /// on the form.
        /// </summary>
        public TabControl Tab
        {
            get => tabControl1;
            set
            {
                lock (_objLockTab)
                {
                    tabControl1 = value;
                }
            }
        }

        public RTBControl Chat
        {
            get => rtbControl1;
            set => rtbControl1 = value;
        }

        public RTBControl Whisper
        {
            get => rtbControl2;
            set => rtbControl2 = value;
        }

        public UcLists Lists
        {
            get => ucLists1;
            set => ucLists1 = value;
        }

        /// <summary>
        /// Subscribes this form to one bot connection's socket, logon and realm events. Each
        /// handler writes a line to ConsoleRTF through AddText, which marshals when an event fires
        /// off the UI thread.
        /// </summary>
        public void RegisterEventsForBot(Bot b)
        {
            b.Con.HandleSocketEvent += ConEvtSocketInfo;
            b.Con.HandleBattleNetLogonEvents += ConEvtBnetLogonEvents;
            b.Con.HandleRealmInformation += ConHandleRealmInformation;
        }

        private void ConHandleRealmInformation(string message)
        {
            AddText(ConsoleRTF, Color.AliceBlue, "[REALM] " + message);
        }

        /// <summary>
        /// Off the UI thread it re-enters itself through Invoke, so the caller blocks until the
        /// item is added on the UI thread. The args are stored as given in a ChatItem, for example
        /// a Color followed by the text.
        /// </summary>
        public void AddText(ChatDocument builder, params object[] args)
        {
            if(InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AddText(builder,args)));
                return;
            }

            builder.Add(new ChatItem {Args = args});
        }

        /// <summary>
        /// Order matters here: BotCore.Main and ConnectionFunctions.Main are set first so the
        /// static helpers called below can reach the form. SetFont runs before IsLoaded is true, so
        /// its RefreshSelectedTab call returns early.
        /// </summary>
        private void MainFormShown(object sender, EventArgs e)
        {
            BotCore.Main = this;
            ConnectionFunctions.Main = this;
            Functions.LoadGlobalConfig();
            SetFont();
            ConsoleRTF.RegenerateData();
            UpdateRTF.RegenerateData();
            LogSystem.Init();
            TabViews = new Dictionary<TabPageExPageType, HandleTabView>
            {
                {TabPageExPageType.Console, ViewConsoleTab},
                {TabPageExPageType.Updates, ViewUpdateTab},
                {TabPageExPageType.BattleNetProfile, ViewBattleNetProfileTab},
            };

            // Drops the designer's plain "Console" page so every tab in the control is a TabPageEx
            // that the selection handlers can cast.
            tabControl1.TabPages.Clear();

            ConsoleTab = new TabPageEx("Console", TabPageExPageType.Console);
            UpdateTab = new TabPageEx("Updates", TabPageExPageType.Updates);

            tabControl1.TabPages.Add(ConsoleTab);
            tabControl1.TabPages.Add(UpdateTab);

            // The toggle items start checked because both pages were just added.
            toggleConsoleTabToolStripMenuItem.Checked = true;
            toggleUpdatesTabToolStripMenuItem.Checked = true;
            toolStripDisplayNameAndServerOnProfile.Checked = false;
            ConsoleRTF.IsSelected = true;
            UpdateRTF.IsSelected = false;
            Chat.UseData(ConsoleRTF);

            ConnectionFunctions.Main = this;
            BotCore.CheckBanFilters();

            checkForUpdatesOnStartupToolStripMenuItem.Checked = Functions.GlobalConfig.CheckForUpdatesOnStartup;
            checkForUpdatesPeriodicallyToolStripMenuItem.Checked = Functions.GlobalConfig.CheckForUpdatesPeriodically;
            MinimizeToTrayMenuItem.Checked = Functions.GlobalConfig.MinimizeToTray;
            toggleStatusMenuToolStripMenuItem.Checked = Functions.GlobalConfig.StatusMenu;
            statusStrip1.Visible = Functions.GlobalConfig.StatusMenu;

            toolStripDisplayNameAndServerOnProfile.Checked = Functions.GlobalConfig.DisplayNameAndServerForProfile;

            // Clamps the saved size to at least 600 x 400 and writes it back. For example, a
            // stored height of 300 becomes 400 before the form is sized and the config is saved.
            Functions.GlobalConfig.FormHeight = Functions.GlobalConfig.FormHeight >= 400 ? Functions.GlobalConfig.FormHeight : 400;
            Functions.GlobalConfig.FormWidth = Functions.GlobalConfig.FormWidth >= 600 ? Functions.GlobalConfig.FormWidth : 600;
            Height = Functions.GlobalConfig.FormHeight;
            Width = Functions.GlobalConfig.FormWidth;
            Functions.SaveGlobalConfig();
            BotCore.SetTabIcons();
            tabControl1.ImageList = BotCore.TabIcons;

            // On non-Linux systems the tray icon starts hidden, takes the window icon and short
            // version text, and shows only when MinimizeToTray is on.
            if (!ConnectionFunctions.IsLinux())
            {
                notifyIcon1.Visible = false;
                notifyIcon1.Icon = Icon;
                notifyIcon1.Text = Functions.BotVersionShort;
                if (Functions.GlobalConfig.MinimizeToTray)
                {
                    notifyIcon1.Visible = true;
                }

            }

            // Removes leftover Temp content from earlier runs. Any failure, such as a file in use,
            // is ignored so startup continues.
            try
            {
                if (Directory.Exists("Temp"))
                {
                    Directory.Delete("Temp", true);
                }
            }
            catch
            {
                
            }

            // Relative folders under the current directory that later code reads from and writes
            // to.
            Functions.CreateFolderIfNotExist("Hashes");
            Functions.CreateFolderIfNotExist("Warden");
            Functions.CreateFolderIfNotExist("CheckRevision");
            Functions.CreateFolderIfNotExist("Profiles");
            Functions.CreateFolderIfNotExist("Plugins");
            Functions.CreateFolderIfNotExist("Databases");
            Functions.CreateFolderIfNotExist("Icons");

            // One hash folder per game code. Each path goes through FormatDirectory like the other
            // relative paths in this form.
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\WAR3\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\W2BN\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\D2DV\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\STAR\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\D2XP\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\JSTR\\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory("Hashes\\DRTL\\"));
            // Lockdown is removed on each start the same way as Temp, with errors ignored.
            try
            {
                if (Directory.Exists("Lockdown"))
                {
                    Directory.Delete("Lockdown", true);
                }
            }
            catch
            {
                
            }
            // Icons are loaded from icons.bni only when the file exists, so a missing file leaves
            // the icon set unchanged.
            string icons = ConnectionFunctions.FormatDirectory(Environment.CurrentDirectory + "\\Icons\\icons.bni");
            if (File.Exists(icons))
            {
                Icons.ProcessIcons(Icons.ProcessType.Set, icons);
            }

            // On Linux, each plugin that RelocatedPlugins reports is copied into Plugins,
            // overwriting any older copy, and the source is then deleted. The first failure ends
            // the loop and leaves the remaining plugins where they are.
            if (ConnectionFunctions.IsLinux())
            {
                List<string> plugins = Functions.RelocatedPlugins();
                try
                {
                    foreach (var plugin in plugins)
                    {
                        File.Copy(plugin, ConnectionFunctions.FormatDirectory("Plugins\\" + plugin), true);
                        File.Delete(ConnectionFunctions.FormatDirectory(plugin));
                    }
                }
                catch
                {

                }

                // There is no tray on this path, so the tray item and the separators around it are
                // hidden.
                MinimizeToTrayMenuItem.Visible = false;
                MinimizeToTrayMenuItem.Enabled = false;
                toolStripSeparator1.Visible = false;
                toolStripSeparator2.Visible = false;
                toolStripSeparator3.Visible = false;
            }
            // The auto timer is only configured here; ToolStripMenuItem2Click starts it.
            _autoTimer.Interval = 1500;
            _autoTimer.Tick += TrmAutoTick;
            // Profiles must be loaded before DoInternetRelated, which walks Functions.Profiles to
            // auto-load bots.
            Functions.LoadProfiles();
            DoInternetRelated();
            // Subscribed only after the Height and Width assignments above, so sizing the form at
            // startup does not run FrmMainResize.
            Resize += FrmMainResize;
            toolStripStatusLabel1.Text = "";
            toolStripStatusLabel2.Text = "";
            toolStripStatusLabel3.Text = "";
            StatusBarTimer.Interval = 2000;
            StatusBarTimer.Tick += StatusBarTimerTick;
            StatusBarTimer.Enabled = true;
            // Disposed with the window, like the designer's timer, so neither ticks after it.
            components.Add(StatusBarTimer);
            components.Add(_autoTimer);
            
            if (!ConnectionFunctions.IsLinux())
            {
                Invoke(new MethodInvoker(BotCore.CleanMemory));
            }
            // From here on, tab selection changes load views. Before this point,
            // TabControl1SelectedIndexChanged and RefreshSelectedTab return early.
            IsLoaded = true;
            PluginFunctions.SetDoubleBuffered(Lists);
            PluginFunctions.SetDoubleBuffered(Chat);
            PluginFunctions.SetDoubleBuffered(Whisper);
            AddText(ConsoleRTF, Color.DeepSkyBlue, "Welcome to " + Functions.BotVersion + " \n");
            AddText(ConsoleRTF, Color.Gray, "A multi-functional battle.net bot developed By Alex Sample");
            AddText(ConsoleRTF, Color.DeepSkyBlue, "Website: http://www.botmaker.example");
            AddText(ConsoleRTF, Color.Gray, "Sponsored by: http://sponsor.example/ ");
            // Rebinds Chat to ConsoleRTF so the welcome lines just added are shown.
            Chat.UseData(ConsoleRTF);
        }

        public int ClearMemoryCount;
        public bool IsLoaded;
        /// <summary>
        /// Counts status-bar ticks toward the next forced garbage collection.
        /// </summary>
        private int _gcCount;

        /// <summary>
        /// Fills in default fonts only when the config has none. Only in that case does it set
        /// rtbControl1's font and rebuild RTFLib.RTFHeader from the font name; an existing config
        /// font leaves both untouched here.
        /// </summary>
        public void SetFont()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(SetFont));
                return;
            }
            if (Functions.GlobalConfig.RTBFont == null)
            {
                Font font = new Font("Verdana", 18, FontStyle.Regular);
                Functions.GlobalConfig.RTBFont = font;
                rtbControl1.Font = font;
                RTFLib.RTFHeader = @"{\rtf1\ansi\ansicpg1250\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 " + Functions.GlobalConfig.RTBFont.Name + ";}}";
            }

            if (Functions.GlobalConfig.ListViewFont == null)
            {
                Font font = new Font("Verdana", 9, FontStyle.Regular);
                Functions.GlobalConfig.ListViewFont = font;
            }

            // Reloads the current tab's view so its controls pick up the font settings.
            RefreshSelectedTab();

        }

        /// <summary>
        /// With the counter starting at 0, it passes 250 after 251 increments, so the 252nd tick
        /// collects and resets. At 2000 ms per tick, that is one full collection about every 504
        /// seconds.
        /// </summary>
        private void StatusBarTimerTick(object sender, EventArgs e)
        {
            if (_gcCount > 250)
            {
                _gcCount = 0;
                GC.Collect(GC.MaxGeneration);
            }
            else
            {
                _gcCount++;
            }

            UpdateStatusBar();
        }

        /// <summary>
        /// Runs once from MainFormShown. It optionally checks for bot updates, initialises the
        /// server database, auto-loads the flagged profiles, and puts the Console tab back at
        /// position 0.
        /// </summary>
        private void DoInternetRelated()
        {
            bool noUpdates = false;
            if (Args != null && Args.Length > 0)
            {
                noUpdates = true;
            }

            if (!noUpdates)
            {
                if (Functions.GlobalConfig.CheckForUpdatesOnStartup)
                {
                    // Only the construction is used; the CheckFiles instance is not stored.
                    new CheckFiles(FileCheckType.Bot);
                }
            }

            ServerDatabase.Init();

            foreach (ProfileDatabase profile in Functions.Profiles)
            {
                if (profile.BotSettings.AutoLoad)
                {
                    BotCore.LoadProfile(profile);
                }
            }

            // Removing and reinserting the tab puts Console first, ahead of any tabs added while
            // the profiles loaded.
            tabControl1.TabPages.Remove(ConsoleTab);
            tabControl1.TabPages.Insert(0, ConsoleTab);
            UpdateProfiles();
        }

        /// <summary>
        /// Marshals to the UI thread before filling Lists with the profile overview shown on the
        /// Console tab.
        /// </summary>
        private void ConsoleProfiles()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ConsoleProfiles));
                return;
            }
            Lists.ShowConsoleProfiles();
        }

        /// <summary>
        /// Called every 2 s and after each tab change. It returns at once while the status menu is
        /// hidden, and that also skips the day-change check below, so bots get no DayChanged call
        /// until the menu is shown again.
        /// </summary>
        public void UpdateStatusBar()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateStatusBar));
                return;
            }

            if (!toggleStatusMenuToolStripMenuItem.Checked)
            {
                return;
            }

            // Only the day of month is compared. When it differs, every loaded bot gets the new
            // date and a DayChanged call before the labels are drawn.
            if (CurrentDay.Day != DateTime.Now.Day)
            {
                CurrentDay = DateTime.Now;
                foreach (Bot b in BotCore.Bots)
                {
                    b.CurrentDateTime = CurrentDay;
                    b.DayChanged();
                }
                    
            }
            // A selected page that is not a TabPageEx, or no selected page at all, leaves the
            // labels as they were.
            TabPageEx p = (tabControl1.SelectedTab as TabPageEx);
            if (p == null)
            {
                return;
            }
            if (p.PageType == TabPageExPageType.BattleNetProfile)
            {
                toolStripStatusLabel1.Text = $"Banned: {p.Bot.BanCount}";
                toolStripStatusLabel2.Text = $"Filtered Messages: {p.Bot.Con.MessagesFiltered}";
                try
                {
                    // Any exception while reading the endpoint, such as a null endpoint or a
                    // failed cast, shows "offline". When the configured server is a host name, the
                    // resolved address differs from it, so both are shown.
                    if (p.Bot.Con.IsConnected)
                    {
                        string address = ((IPEndPoint)p.Bot.Con.ConnectedBnetRemoteEndpoint).Address.ToString();
                        toolStripStatusLabel4.Text = address == p.Bot.Pro.ConnectionSettings.bnet_server.Trim()
                            ? "Connected To: " + p.Bot.Pro.ConnectionSettings.bnet_server
                            : $"Connected To: {address} ({p.Bot.Pro.ConnectionSettings.bnet_server})";
                    }
                    else
                    {
                        toolStripStatusLabel4.Text = "Connected To: offline";
                    }
                }
                catch
                {
                    toolStripStatusLabel4.Text = "Connected To: offline";
                }
                // Shows a queue count only when a queue system is attached to the connection.
                toolStripStatusLabel3.Text = p.Bot.Con.QueueSystem != null ? $"Queue: {p.Bot.Con.QueueSystem.QueueCount()}" : "Queue: No queue plugin loaded";
            }
            else if (p.PageType == TabPageExPageType.Console)
            {
                toolStripStatusLabel2.Text = $"Loaded Profiles: {BotCore.Bots.Count}";
                toolStripStatusLabel1.Text = $"Total Profile: {Functions.Profiles.Count}";
                toolStripStatusLabel3.Text = "";
                toolStripStatusLabel4.Text = "";
            }
            else if (p.PageType == TabPageExPageType.Updates)
            {
                toolStripStatusLabel1.Text = $"Update Files: {Functions.UpdateFiles.Items.Count}";
                toolStripStatusLabel2.Text = "";
                toolStripStatusLabel3.Text = "";
                toolStripStatusLabel4.Text = "";
            }
        }

        /// <summary>
        /// An out-of-range index, including any index when there are no tabs, is ignored.
        /// </summary>
        public void SelectTab(int index)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => SelectTab(index)));
                return;
            }

            if (index < 0 || tabControl1.TabCount <= index)
            {
                return;
            }

            tabControl1.SelectedIndex = index;
        }

        /// <summary>
        /// Reloads the view only when the selected tab is a profile tab whose bot uses this
        /// profile. If that tab is already LastActive, ViewBattleNetProfileTab just re-marks the
        /// bot selected and returns.
        /// </summary>
        public void RegenData(ProfileDatabase pro)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => RegenData(pro)));
                return;
            }
            TabPageEx p = (tabControl1.SelectedTab as TabPageEx);
            if (p?.PageType != TabPageExPageType.BattleNetProfile)
            {
                return;
            }

            if (p.Bot.Pro != pro)
            {
                return;
            }

            ViewBattleNetProfileTab(p);

        }

        /// <summary>
        /// Resets the shared controls for the Console tab: it clears the lists, text and profile
        /// menu, restores the console timestamp format and the 250-line limit, binds ConsoleRTF,
        /// and lists the profiles. Any exception is absorbed, so a failure part way leaves the
        /// steps done so far in place.
        /// </summary>
        private void ViewConsoleTab(TabPageEx tab)
        {
            try
            {
                Lists.ClearClan();
                Lists.CleanFriends();
                Lists.ClearChannel();
                Chat.RTB.Clear();
                Whisper.RTB.Clear();
                menuStrip1.Items.RemoveByKey("menuStripProfile");
                Chat.TimeStampFormat = "{0} - ";
                Chat.LineLimit = 250;
                ConsoleRTF.IsSelected = true;
                UpdateRTF.IsSelected = false;
                Chat.UseData(ConsoleRTF);
                ConsoleProfiles();
                if (LastActive != null)
                {
                    // The previous bot is deselected so it does not keep drawing into the shared
                    // controls.
                    LastActive.Bot.IsSelected = false;
                }

                LastActive = null; 
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same reset as the Console view, but it binds UpdateRTF and does not list profiles, so
        /// the side lists stay empty. Whisper is cleared but not rebound.
        /// </summary>
        private void ViewUpdateTab(TabPageEx tab)
        {
            try
            {
                Lists.ClearClan();
                Lists.CleanFriends();
                Lists.ClearChannel();
                Chat.RTB.Clear();
                Whisper.RTB.Clear();
                menuStrip1.Items.RemoveByKey("menuStripProfile");
                Chat.TimeStampFormat = "{0} - ";
                Chat.LineLimit = 250;
                ConsoleRTF.IsSelected = false;
                UpdateRTF.IsSelected = true;
                Chat.UseData(UpdateRTF);
                if (LastActive != null)
                {
                    LastActive.Bot.IsSelected = false;
                }

                LastActive = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Shows one bot in the shared controls. The previous bot is deselected first and the new
        /// one is marked selected. A full reload follows only when the tab differs from LastActive;
        /// that reload clears the lists, applies the profile's timestamp format and line limit,
        /// refills the channel, friends and clan lists when connected, swaps in the bot's menu, and
        /// binds its chat and whisper documents.
        /// </summary>
        private void ViewBattleNetProfileTab(TabPageEx tab)
        {
            try
            {
                if (LastActive != null)
                {
                    // A previous tab with image index 1 is reset to the blue tab colour, both on
                    // the page and in the bot's MyTabColor.
                    if (LastActive.ImageIndex == 1)
                    {
                        LastActive.Bot.IsSelected = false;
                        BotCore.SetTabColor(LastActive, TabColors.Blue);
                        LastActive.Bot.MyTabColor = TabColors.Blue;
                    }
                    else
                    {
                        LastActive.Bot.IsSelected = false;
                    }
                }

                ConsoleRTF.IsSelected = false;
                UpdateRTF.IsSelected = false;
                
                tab.Bot.IsSelected = true;

                // Re-selecting the shown tab stops here, so its lists and text are not rebuilt.
                if (LastActive == tab)
                {
                    return;
                }

                if (LastActive != null)
                    LastActive.Bot.IsSelected = false;

                Lists.ClearClan();
                Lists.CleanFriends();
                Lists.ClearChannel();
                Chat.RTB.Clear();
                Whisper.RTB.Clear();
                LastActive = tab;
                
                Chat.TimeStampFormat = tab.Bot.Pro.BotSettings.TimeStampFormat;
                Chat.LineLimit = tab.Bot.Pro.BotSettings.LineLimit;
                Whisper.TimeStampFormat = tab.Bot.Pro.BotSettings.TimeStampFormat;
                Whisper.LineLimit = tab.Bot.Pro.BotSettings.LineLimit;

                rtbControl1.LineLimit = Chat.LineLimit;
                rtbControl2.LineLimit = Whisper.LineLimit;

                // List data comes from the live connection. A disconnected bot shows "offline" for
                // both channel and clan instead.
                if (tab.Bot.Con.IsConnected)
                {
                    tab.Bot.Channel.RegenerateData();
                    Lists.SetChannel(tab.Bot.Con.CurrentChannel);
                    if (tab.Bot.Con.FriendsList != null)
                    {
                        foreach (BattleNetFriendUser friendUser in tab.Bot.Con.FriendsList)
                        {
                            Lists.AddUserToFriends(friendUser);
                        }
                    }
                    if (tab.Bot.Con.ClanList != null)
                    {
                        Lists.SetClan(tab.Bot.Con.CurrentClan);
                        foreach (BattleNetClanUser clanUser in tab.Bot.Con.ClanList)
                        {
                            Lists.AddUserToClan(clanUser);
                        }
                    }
                }
                else
                {
                    Lists.SetChannel("offline");
                    Lists.SetClan("offline");
                }
                menuStrip1.Items.RemoveByKey("menuStripProfile");
                // Index 1 places the bot's menu between the "Bot" and "Features" menus.
                // RemoveByKey above ensures only one profile menu is present.
                menuStrip1.Items.Insert(1, tab.Bot.MyMenus);
                ConsoleRTF.IsSelected = false;
                UpdateRTF.IsSelected = false;
                UpdateProfiles();
                Chat.UseData(tab.Bot.Chat);
                Whisper.UseData(tab.Bot.Whisper);
            }
            catch
            {

            }
        }

        /// <summary>
        /// When the next tab takes the removed shown tab's place, the selected index stays and no
        /// tab change runs, so the removed tab's bot is deselected here; a selected bot would go
        /// on drawing its users into the lists.
        /// </summary>
        private void TabControl1ControlRemoved(object sender, ControlEventArgs e)
        {
            if (e.Control == LastActive)
                LastActive.Bot.IsSelected = false;
        }

        /// <summary>
        /// Dispatches the new tab to its TabViews handler, then refreshes the status bar. When no
        /// tab is selected, tab is null and the exception is absorbed by the catch, so the status
        /// bar is not refreshed either.
        /// </summary>
        private void TabControl1SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!IsLoaded)
                {
                    return;
                }

                TabPageEx tab = (TabPageEx)tabControl1.SelectedTab;
                if (TabViews.ContainsKey(tab.PageType))
                {
                    TabViews[tab.PageType](tab);
                }
                UpdateStatusBar();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Like the selection handler, but it tolerates no selected tab and marshals to the UI
        /// thread. Used after font changes.
        /// </summary>
        private void RefreshSelectedTab()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RefreshSelectedTab));
                return;
            }
            if (!IsLoaded)
            {
                return;
            }

            TabPageEx tab = (TabPageEx)tabControl1.SelectedTab;
            if (tab != null && TabViews.ContainsKey(tab.PageType))
            {
                TabViews[tab.PageType](tab);
            }
            UpdateStatusBar();
        }

        /// <summary>
        /// Redraws the profile list only when the Console tab is on screen; other tabs show bot
        /// lists instead.
        /// </summary>
        public void UpdateProfiles()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateProfiles));
                return;
            }
            TabPageEx tab = (tabControl1.SelectedTab as TabPageEx);
            if (tab?.PageType == TabPageExPageType.Console)
            {
               ConsoleProfiles();
            }
        }

        /// <summary>
        /// A bot with a GUI tab is shown by selecting that tab, which fires the selection handler
        /// and loads its view. A bot without a GUI tab only has its menu swapped into the strip. A
        /// null bot is ignored.
        /// </summary>
        public void HandleProfilesClick(Bot b)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => HandleProfilesClick(b)));
                return;
            }

            if (b != null)
            {
                if (b.Pro.BotSettings.GUI)
                {
                    tabControl1.SelectedTab = b.MyTabPage;
                }
                else
                {
                    menuStrip1.Items.RemoveByKey("menuStripProfile");
                    menuStrip1.Items.Insert(1, b.MyMenus);
                }
            }
        }

        /// <summary>
        /// Takes the profile menu out of the strip after a bot without a GUI tab is unloaded.
        /// </summary>
        public void UnloadedNonGUI()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UnloadedNonGUI));
                return;
            }

            menuStrip1.Items.RemoveByKey("menuStripProfile");
        }

        /// <summary>
        /// Unlike its neighbours it does not marshal, so it must be called on the UI thread. It
        /// swaps in the new menu only when b is the bot of the selected profile tab.
        /// </summary>
        public void MenuChanged(Bot b)
        {
            TabPageEx p = (tabControl1.SelectedTab as TabPageEx);
            if (p?.PageType != TabPageExPageType.BattleNetProfile)
            {
                return;
            }

            if (b != p.Bot)
                return;
                
            menuStrip1.Items.RemoveByKey("menuStripProfile");
            menuStrip1.Items.Insert(1, p.Bot.MyMenus);
        }

        /// <summary>
        /// With the tray icon visible, minimizing hides the window and any other state shows it.
        /// Size is saved only in the Normal state and is clamped first; for example, a width
        /// dragged to 500 is reset to 600 before it is stored.
        /// </summary>
        private void FrmMainResize(object sender, EventArgs e)
        {
            if (!ConnectionFunctions.IsLinux())
            {
                if (notifyIcon1.Visible)
                {
                    if (WindowState == FormWindowState.Minimized)
                    {
                        Hide();
                    }
                    else
                    {
                        Show();
                    }
                }
            }

            if (WindowState != FormWindowState.Normal)
            {
                return;
            }
            Width = Width >= 600 ? Width : 600;
            Height = Height >= 400 ? Height : 400;
            Functions.GlobalConfig.FormWidth = Width;
            Functions.GlobalConfig.FormHeight = Height;
            Functions.SaveGlobalConfig();       
        }

        /// <summary>
        /// Logs each logon event to the console document as "[user] event info".
        /// </summary>
        private void ConEvtBnetLogonEvents(string user, BattleNetLoginEventID evt, string info)
        {
            AddText(ConsoleRTF, Color.SkyBlue, $"[{user}] {evt} {info}");
        }

        /// <summary>
        /// Colours each socket event line by outcome: green for connected and logged on, yellow for
        /// timeout, red for logon failure and disconnect. Event values not listed here add no line.
        /// </summary>
        private void ConEvtSocketInfo(ServiceType sck, SocketEvent sckEvent, string user, string message)
        {
            switch (sckEvent)
            {
                case SocketEvent.Connected:
                    AddText(ConsoleRTF, Color.Green, $"[{user}] {sck} {sckEvent} {message}");
                    break;
                case SocketEvent.LoggedOn:
                    AddText(ConsoleRTF, Color.Green, $"[{user}] {sck} {sckEvent} {message}");
                    break;
                case SocketEvent.Timeout:
                    AddText(ConsoleRTF, Color.Yellow, $"[{user}] {sck} {sckEvent} {message}");
                    break;
                case SocketEvent.LogonFailure:
                    AddText(ConsoleRTF, Color.Red, $"[{user}] {sck} {sckEvent} {message}");
                    break;
                case SocketEvent.Disconnected:
                    AddText(ConsoleRTF, Color.Red, $"[{user}] {sck} {sckEvent} {message}");
                    break;
            }
        }

        /// <summary>
        /// Index into BotCore.Bots of the bot the next auto tick handles.
        /// </summary>
        private int _autoCount = 0;
        /// <summary>
        /// Minutes counted since the last periodic update check; TrmMainTick advances and resets
        /// it.
        /// </summary>
        private int _checkForUpdateCount;

        /// <summary>
        /// Handles one bot per tick. With three bots, ticks at 1.5, 3 and 4.5 s handle bots 0, 1
        /// and 2, and the tick at 6 s resets the index and stops the timer. If bots are removed
        /// mid-run so the count falls to the index, the next tick stops.
        /// </summary>
        private void TrmAutoTick(object sender, EventArgs e)
        {
            if (_autoCount >= BotCore.Bots.Count)
            {
                _autoCount = 0;
                _autoTimer.Stop();
                return;
            }

            // In Connect mode, only bots whose tab colour is Red (not connected) are connected. The
            // others are skipped but still advance the index.
            if (_autoAction == EnumAuto.Connect && BotCore.Bots[_autoCount].MyTabColor == TabColors.Red)
            {
                BotCore.Bots[_autoCount].Con.Connect();
            }

            // Disconnect mode acts on every bot, whatever its tab colour.
            if (_autoAction == EnumAuto.Disconnect)
            {
                BotCore.Bots[_autoCount].Con.Disconnect();
            }
                
            _autoCount++;
        }

        /// <summary>
        /// Takes object so it fits callbacks that pass a single object argument; anything other
        /// than a Bot fails the cast. After connecting, icons are reloaded from the icon file when
        /// the profile's ServerTag1 is empty.
        /// </summary>
        public void DoVoidConnect(object o)
        {
            var b = (Bot) o;
            b.Con.Connect();
            if (b.Pro.ServerTag1 == "")
            {
                Icons.ProcessIcons(Icons.ProcessType.Set, "Icons\\icons.bni");
            }
        }

        /// <summary>
        /// Connect is the only mode set in this form, by Connect All.
        /// </summary>
        private EnumAuto _autoAction = EnumAuto.Connect;

        /// <summary>
        /// Closing passes three checks. While a download runs, answering Yes closes at once and
        /// returns before the save step below. An unsubmitted error report asks for confirmation.
        /// Unless ForceClose or CancelUpdate is set, a final prompt decides whether to disconnect
        /// and save each bot or cancel the close.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (BotCore.IsDownloading && !BotCore.CancelUpdate)
            {
                DialogResult result = MessageBox.Show("Asgard3 is still downloading would you like to shutdown?",
                    "Shutdown", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                }
                return;
            }


            if (Program.Handler.Error != null && !Program.Handler.Error.Processed)
            {
                DialogResult result = MessageBox.Show("Error report has yet to have been submitted, are you sure you want to exit? ",
                    "Shutdown", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (!BotCore.ForceClose && !BotCore.CancelUpdate)
            {
                DialogResult result = MessageBox.Show("Are you sure you want to exit?",
                    "Shutdown", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    foreach (var bot in BotCore.Bots)
                    {
                        bot.Con.Disconnect();
                        // Each bot's profile is queued to FileManager for writing, and its chat
                        // history is saved.
                        FileManager.Enqueue(new FileUserProfileItem(bot.Pro));
                        BotCore.SaveChatHistory(bot);
                    }
                    // Spins on the UI thread until FileManager stops processing, so the queued
                    // profile writes finish before the form closes.
                    do {} while (FileManager.IsProcessing);
                    return;
                }

                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Application.Exit raises FormClosing, so the prompts in frmMain_FormClosing still run and
        /// can cancel the exit.
        /// </summary>
        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Connect All is staggered through _autoTimer. If the timer is already running, the walk
        /// continues from the current index.
        /// </summary>
        private void ToolStripMenuItem2Click(object sender, EventArgs e)
        {
            _autoAction = EnumAuto.Connect;
            _autoTimer.Start();
        }

        /// <summary>
        /// Disconnect All acts on every matching bot at once instead of going through the timer.
        /// </summary>
        private void ToolStripMenuItem3Click(object sender, EventArgs e)
        {
            foreach (var bot in BotCore.Bots)
            {
                if (bot.MyTabColor != TabColors.Red)
                {
                    // Bots whose tab colour is Red (not connected) are skipped.
                    bot.Con.Disconnect();
                }
            }

        }

        /// <summary>
        /// Toggles the window from the tray: a normal or maximized window is hidden and minimized,
        /// and any other state is shown and restored.
        /// </summary>
        private void NotifyIcon1MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (WindowState == FormWindowState.Normal || WindowState == FormWindowState.Maximized)
            {
                Hide();
                WindowState = FormWindowState.Minimized;
            }
            else
            {
                Show();
                this.Focus();
                WindowState = FormWindowState.Normal;
            }
        }

        private void ToolStripMenuItem7Click(object sender, EventArgs e)
        {
            BotCore.OpenFolder(Environment.CurrentDirectory);
        }

        private void ToolStripMenuItem9Click(object sender, EventArgs e)
        {
            BotCore.OpenWebsite("http://sponsor.example/Forum2/asgard3/");
        }
        /// <summary>
        /// One profile loader is reused until it is closed and disposed; a null or disposed form is
        /// replaced before showing.
        /// </summary>
        private LoadProfileForm _profileForm;
        private void ToolStripMenuItem12Click(object sender, EventArgs e)
        {
            if (_profileForm == null)
            {
                _profileForm = new LoadProfileForm();
            }
            if (_profileForm.IsDisposed)
            {
                _profileForm = new LoadProfileForm();
            }
            _profileForm.Show();
                   
        }

        /// <summary>
        /// The profile manager is held on BotCore rather than on this form, so other code sees the
        /// same instance.
        /// </summary>
        private void ToolStripMenuItem13Click(object sender, EventArgs e)
        {
            if (BotCore.ProfileManager == null) { BotCore.ProfileManager = new ProfileManagerForm();}
            if (BotCore.ProfileManager.IsDisposed) { BotCore.ProfileManager = new ProfileManagerForm();}
            BotCore.ProfileManager.Show();
        }

        /// <summary>
        /// Ignored while a download runs. Otherwise it makes sure the Updates tab is present and
        /// selected, keeps its toggle item checked, and starts the hash check.
        /// </summary>
        private void CheckHashesToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (!BotCore.IsDownloading)
            {
                BotCore.ShowUpdates = true;
                BotCore.Main.Focus();
                if (!tabControl1.TabPages.Contains(UpdateTab))
                {
                    // Inserts the Updates tab right after Console when Console is present (index
                    // 1), otherwise first (index 0).
                    tabControl1.TabPages.Insert(tabControl1.TabPages.Contains(ConsoleTab) ? 1 : 0, UpdateTab);
                }
                tabControl1.SelectedTab = UpdateTab;
                toggleUpdatesTabToolStripMenuItem.Checked = true;
                new CheckFiles(FileCheckType.Hashes);
            }
        }

        private void ToolStripMenuItem15Click(object sender, EventArgs e)
        {
            BotCore.OpenFile("changelog.txt");
        }

        private void ToolStripMenuItem16Click(object sender, EventArgs e)
        {
            BotCore.OpenFile("readme.txt");
        }

        /// <summary>
        /// The same flow as the hash check, but it runs a bot-file check.
        /// </summary>
        private void CheckForBotUpdatesToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (BotCore.IsDownloading)
            {
                return;
            }

            BotCore.ShowUpdates = true;
            BotCore.Main.Focus();
            if (!tabControl1.TabPages.Contains(UpdateTab))
            {
                tabControl1.TabPages.Insert(tabControl1.TabPages.Contains(ConsoleTab) ? 1 : 0, UpdateTab);
            }
            tabControl1.SelectedTab = UpdateTab;
            toggleUpdatesTabToolStripMenuItem.Checked = true;
            new CheckFiles(FileCheckType.Bot);
        }

        private void TrmMainTick(object sender, EventArgs e)
        {
            // While disabled the counter does not advance, so re-enabling resumes the count from
            // where it stopped.
            if (!Functions.GlobalConfig.CheckForUpdatesPeriodically)
            {
                return;
            }

            // trmMain fires every 60000 ms. The post-increment lets ticks with old values below
            // CheckForUpdateTime (minutes, 360 by default) return, so a check runs on the tick after
            // that many minutes. The counter then restarts.
            if (_checkForUpdateCount++ < Functions.GlobalConfig.CheckForUpdateTime)
            {
                return;
            }
            
            new CheckFiles(FileCheckType.Bot);
            _checkForUpdateCount = 0;
        }
        /// <summary>
        /// The about box is reused until it is closed and disposed, like the profile loader.
        /// </summary>
        private AboutBoxForm _about;
        private void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (_about == null)
            {
                _about = new AboutBoxForm();
            }
            if (_about.IsDisposed)
            {
                _about = new AboutBoxForm();
            }
            _about.Show();
        }

        /// <summary>
        /// Runs the plugin check and brings up the Updates tab. Unlike the two update items above,
        /// it does not check IsDownloading.
        /// </summary>
        private void ToolStripMenuItem1Click(object sender, EventArgs e)
        {
            BotCore.ShowUpdates = true;
            BotCore.CheckPlugins();
            if (!tabControl1.TabPages.Contains(UpdateTab))
            {
                tabControl1.TabPages.Insert(tabControl1.TabPages.Contains(ConsoleTab) ? 1 : 0, UpdateTab);
            }
            tabControl1.SelectedTab = UpdateTab;
            toggleUpdatesTabToolStripMenuItem.Checked = true;
        }

        /// <summary>
        /// The menu check state is the source of truth; it is flipped, copied into the config and
        /// saved.
        /// </summary>
        private void CheckForUpdatesOnStartupToolStripMenuItemClick(object sender, EventArgs e)
        {
            checkForUpdatesOnStartupToolStripMenuItem.Checked = !checkForUpdatesOnStartupToolStripMenuItem.Checked;
            Functions.GlobalConfig.CheckForUpdatesOnStartup = checkForUpdatesOnStartupToolStripMenuItem.Checked;
            Functions.SaveGlobalConfig();
        }

        /// <summary>
        /// Turning the option on shows the tray icon at once, so the next minimize hides the window
        /// through FrmMainResize.
        /// </summary>
        private void ToolStripMenuItem5Click(object sender, EventArgs e)
        {
            MinimizeToTrayMenuItem.Checked = !MinimizeToTrayMenuItem.Checked;
            Functions.GlobalConfig.MinimizeToTray = MinimizeToTrayMenuItem.Checked;
            notifyIcon1.Visible = Functions.GlobalConfig.MinimizeToTray;
            Functions.SaveGlobalConfig();
        }

        public TextBox ChatText
        {
            get => textBox1;
            set => textBox1 = value;
        }

        /// <summary>
        /// Sends on Enter only. Setting e.Handled keeps the Enter character out of the multiline
        /// box, and the text is cleared afterwards. Pasted multi-line text is split by FormatInput.
        /// </summary>
        private void TextBox1KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Enter)
            {
                return;
            }
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                return;
            }
            // Text typed while no bot's tab is selected (Console, Updates) is discarded without
            // sending.
            if ((tabControl1.SelectedTab as TabPageEx)?.PageType != TabPageExPageType.BattleNetProfile)
            {
                e.Handled = true;
                textBox1.Text = null;
                return;
            }
            TabPageEx tab = tabControl1.SelectedTab as TabPageEx;
            if (tab != null)
            {
                // The Where clause runs IsCommand lazily for each piece during the loop. Pieces it
                // accepts are not queued; each queued piece updates LastTalkTime.
                foreach (var input in FormatInput(textBox1.Text).Where(s => !tab.Bot.IsCommand(s)))
                {
                    tab.Bot.Con.EnqueueMessage(input);
                    tab.Bot.Con.LastTalkTime = DateTime.Now;
                }
            }
            e.Handled = true;
            textBox1.Text = null;
        }

        /// <summary>
        /// Off the UI thread the selection is read through Invoke and returned to the caller; it
        /// can be null.
        /// </summary>
        public TabPageEx GetSelectedTab()
        {
            if (InvokeRequired)
            {
                return (TabPageEx)Invoke(new Func<TabPageEx>(GetSelectedTab));
            }
            return tabControl1.SelectedTab as TabPageEx;
        }

        private void FrmMainMouseMove(object sender, MouseEventArgs e)
        {
            // Coordinates are relative to the form's client area, as MouseEventArgs reports them.
            BotCore.CurrentMousePoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Turning the option on asks for a minute count with a default of "360". A non-numeric
        /// answer shows a message and keeps the previous CheckForUpdateTime, but the option stays
        /// on. A value of 0 makes TrmMainTick check on every tick.
        /// </summary>
        private void CheckForUpdatesPeriodicallyToolStripMenuItemClick(object sender, EventArgs e)
        {
            checkForUpdatesPeriodicallyToolStripMenuItem.Checked = !checkForUpdatesPeriodicallyToolStripMenuItem.Checked;
            Functions.GlobalConfig.CheckForUpdatesPeriodically = checkForUpdatesPeriodicallyToolStripMenuItem.Checked;
            if (checkForUpdatesPeriodicallyToolStripMenuItem.Checked)
            {
                string result = BotCore.InputBox("Every how many minutes would you like to check for bot updates? I recommend 360 minutes.", "Update count in minutes", "360");
                int count;

                if (int.TryParse(result, out count))
                {
                    Functions.GlobalConfig.CheckForUpdateTime = count;
                }
                else
                {
                    MessageBox.Show(Resources.CheckForUpdatesInvalidValue);
                }
            }
            Functions.SaveGlobalConfig();
        }

        /// <summary>
        /// The check mark is flipped, not read from the tab control, so it tracks the tab only
        /// while every insert and remove goes through these handlers.
        /// </summary>
        private void ToggleConsoleTabToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (tabControl1.Contains(ConsoleTab))
            {
                tabControl1.TabPages.Remove(ConsoleTab);
            }
            else
            {
                tabControl1.TabPages.Insert(0, ConsoleTab);
            }
            toggleConsoleTabToolStripMenuItem.Checked = !toggleConsoleTabToolStripMenuItem.Checked;

        }

        /// <summary>
        /// A reinserted Updates tab goes right after Console when Console is present, otherwise
        /// first.
        /// </summary>
        private void ToggleUpdatesTabToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (tabControl1.Contains(UpdateTab))
            {
                tabControl1.TabPages.Remove(UpdateTab);
            }
            else
            {
                tabControl1.TabPages.Insert(tabControl1.TabPages.Contains(ConsoleTab) ? 1 : 0, UpdateTab);
            }
            toggleUpdatesTabToolStripMenuItem.Checked = !toggleUpdatesTabToolStripMenuItem.Checked;
        }

        /// <summary>
        /// The settings form lives on BotCore and is recreated once disposed, like the profile
        /// manager.
        /// </summary>
        private void ToolStripMenuItem18Click(object sender, EventArgs e)
        {
            if (BotCore.GlobalSettings == null)
            {
                BotCore.GlobalSettings = new GlobalSettingsForm();
            }
            if (BotCore.GlobalSettings.IsDisposed)
            {
                BotCore.GlobalSettings = new GlobalSettingsForm();
            }
            BotCore.GlobalSettings.Show();
        }

        /// <summary>
        /// Splits on each character of Environment.NewLine separately. On Windows "a\r\nb" gives
        /// "a", "", "b", and the empty piece is skipped. Text that lacks the full NewLine sequence
        /// goes to SplitData whole, with any bare line breaks left inside.
        /// </summary>
        private IEnumerable<string> FormatInput(string data)
        {
            if (data.Contains(Environment.NewLine))
            {
                var separators = Environment.NewLine.ToCharArray();
                var dataSplit = data.Split(separators);
                var strings = new List<string>();
                foreach (var s in dataSplit)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        strings.AddRange(SplitData(s));
                    }
                }

                return strings;
            }
            return SplitData(data).ToList();
        }

        /// <summary>
        /// Cuts pieces off the end and inserts each at the front, so the result keeps the original
        /// order with no piece longer than 210 characters.
        /// </summary>
        private IEnumerable<string> SplitData(string data)
        {
            var list = new List<string>();
            while (data.Length > 210)
            {
                if (data.Contains(" "))
                {
                    // Searches for a space from Length - 210 onward, so the tail piece is at most
                    // 210 characters. Without such a space, or past the last multiple of 210, the
                    // cut falls on that multiple. The cut keeps the space at the start of the tail
                    // piece rather than dropping it.
                    int first = data.IndexOf(" ", data.Length - 210, StringComparison.Ordinal);
                    if (first > (data.Length - 1) / 210 * 210 || first < 0)
                    {
                        first = (data.Length - 1) / 210 * 210;
                    }
                    string result = data.Substring(first);
                    list.Insert(0, result);
                    data = data.Substring(0, data.Length - result.Length);
                }
                else
                {
                    // Without spaces the cut falls on the last multiple of 210 before the end. For
                    // 450 characters: (449/210)*210 = 420 gives a 30-character tail, then
                    // 419/210*210 = 210 gives a 210-character piece, leaving 210, so the result is
                    // 210, 210, 30.
                    list.Insert(0, data.Substring((data.Length - 1) / 210 * 210));
                    data = data.Substring(0, (data.Length - 1) / 210 * 210);
                }
            }
            // The remaining head is at most 210 characters. An empty input gives an empty list.
            if (data.Length > 0)
            {
                list.Insert(0, data);
            }

            return list;
        }

        /// <summary>
        /// Hiding the strip also makes UpdateStatusBar return early until it is shown again.
        /// </summary>
        private void ToggleStatusMenuToolStripMenuItemClick(object sender, EventArgs e)
        {
            toggleStatusMenuToolStripMenuItem.Checked = !toggleStatusMenuToolStripMenuItem.Checked;
            statusStrip1.Visible = toggleStatusMenuToolStripMenuItem.Checked;
            Functions.GlobalConfig.StatusMenu = toggleStatusMenuToolStripMenuItem.Checked;
            Functions.SaveGlobalConfig();
        }

        private void toolStripMenuItem11_Click(object sender, EventArgs e)
        {
            BotCore.OpenFile("Asgard3-Guide.pdf");
        }

        /// <summary>
        /// Flips the setting, saves it, and re-applies each bot's TabProfileName to its tab and to
        /// the first item of its menu. The console profile list is redrawn when it is on screen.
        /// </summary>
        private void toolStripDisplayNameAndServerOnProfile_Click(object sender, EventArgs e)
        {
            toolStripDisplayNameAndServerOnProfile.Checked = !toolStripDisplayNameAndServerOnProfile.Checked;
            Functions.GlobalConfig.DisplayNameAndServerForProfile = toolStripDisplayNameAndServerOnProfile.Checked;
            Functions.SaveGlobalConfig();
            foreach (Bot b in BotCore.Bots)
            {
                b.MyTabPage.Text = b.TabProfileName;
                b.MyMenus.DropDownItems[0].Text = b.TabProfileName;
            }
            if (GetSelectedTab()?.PageType == TabPageExPageType.Console)
            {
                ConsoleProfiles();
            }
        }

        /// <summary>
        /// Loads stored chat history into the selected profile tab's bot. Other tab types do
        /// nothing.
        /// </summary>
        private void testSaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TabPageEx tab = GetSelectedTab();
            if (tab.PageType == TabPageExPageType.BattleNetProfile)
            {
                BotCore.LoadChatHistory(tab.Bot);
            }
        }

        private void toolStripMenuItem20_Click(object sender, EventArgs e)
        {
            BotCore.OpenWebsite("https://www.botmaker.example");
        }
    }
}
