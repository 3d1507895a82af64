/*
 * Ties one saved profile to one BattleNetClient connection and to the chat, whisper and channel
 * views that show its traffic. The constructor builds the views, reloads saved chat history,
 * creates the client, subscribes to its events and registers the built-in commands in Commands and
 * CommandFlags, both keyed by the upper-cased name. Whispers and channel talk reach HandleCommand,
 * which strips a trigger and passes the rest to CommandParse; each handler checks CanDoCommand and
 * answers through Respond. HandleGuiBattleNetChatEvents then routes the same events to the views
 * and the FilterQueue. In this file MyDatabase is assigned only by LoadPlugins, and both
 * CanDoCommand and Respond read it.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.XML;
using Asgard3.Data.Channel;
using Asgard3.Data.Chat;
using Asgard3.Filter;
using Asgard3.Forms;
using Asgard3.HttpQueue;
using Asgard3.UserControls;
using Asgard3.Core.Plugin;
using System.Globalization;
using MBNCSUtil;
#endregion

namespace Asgard3.Classes
{
    /// <summary>
    /// Runtime state of one loaded profile. Dispose, UnloadMe and the Unload menu item each take
    /// the instance out of BotCore.Bots.
    /// </summary>
    public class Bot : IDisposable
    {
        #region Event Handling
        /// <summary>
        /// Raised by AddChat(IPlugin, Color, string) with the plugin, the colour and the text.
        /// Exceptions thrown by subscribers are swallowed there.
        /// </summary>
        public event PluginAddChat EventPluginMessage;
        #endregion

        /// <summary>
        /// Backs IsSelected. Friend and clan list updates and the channel header refresh are
        /// applied only while this is true, so the shared list panels show only the selected
        /// profile.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// First-in, first-out queue of pending realmcharacters requests. HandleViewRealmCharacters
        /// appends one, and ConHandleRealmCharList takes the oldest to know which user to answer
        /// and where.
        /// </summary>
        private readonly List<CommandRequestVariables> _tempRealmRequests;
        /// <summary>
        /// Name of the most recent user who whispered the bot. It is set after that whisper's
        /// command handling has run, and the "r" command sends its reply to this name. It stays
        /// empty until the first whisper arrives.
        /// </summary>
        public string LastWhisper = string.Empty;
        /// <summary>
        /// Time of the last profile save queued by ConHandleSaveEvent, used to throttle later
        /// saves.
        /// </summary>
        private DateTime _lastSave = DateTime.Now;
        private TabColors _myTabColor;
        /// <summary>
        /// Counts information events whose text contains "was banned by". Hidden ban messages are
        /// counted as well.
        /// </summary>
        public long BanCount;

        /// <summary>
        /// The setter also pushes the value into Chat and Channel, so both must exist before it
        /// runs; the constructor sets it only after creating them.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                Chat.IsSelected = value;
                Channel.IsSelected = value;
            }
        }

		#region Properties (LastUser, Con, DebugWindow, Pro, MyTabPage, ProfileName, TabProfileName, MyMenus, PluginMenu, Commands, CommandFlags, CommandHelp, FilterQueue, MyTabColor, IsRealmCharacterRequest, NewsCount, MyDatabase, Channel, Chat, Whisper, CurrentDateTime, HistoryFile)
        public UserItem LastUser { get; set; }
		public BattleNetClient Con { get; set; }
        public DebugForm DebugWindow { get; set; }
        public ProfileDatabase Pro { get; set; }
        public TabPageEx MyTabPage { get; set; }
        public string ProfileName
        {
             // The profile's username with ServerTag1 appended when it carries neither tag. If
             // either tag is empty, FormatUserName returns the name unchanged.
             get { return FormatUserName(Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always); }
        }
        public string TabProfileName
        {
            get
            {
                // A global switch picks the raw "username@server" form or the tagged name.
                // ServerMatch uses the same expression for the tab text.
                return Functions.GlobalConfig.DisplayNameAndServerForProfile
                    ? (Pro.ConnectionSettings.username + "@" + Pro.ConnectionSettings.bnet_server)
                    : FormatUserName(Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
            }
        }
        public ToolStripMenuItem MyMenus { get; set; }
        public ToolStripMenuItem PluginMenu { get; set; }
        /// <summary>
        /// Keys are the upper-cased command names from AddCommand, and CommandFlags uses the same
        /// keys. Handlers look up their flags with the upper-cased name that CommandParse or
        /// IsCommand passes in.
        /// </summary>
        public Dictionary<string, ParseCommand> Commands { get; set; }
		public Dictionary<string, DbFlags> CommandFlags { get; set; }
		public Dictionary<string, string> CommandHelp { get; set; }
		public FilterQueue FilterQueue { get; set; }
		public TabColors MyTabColor
		{
			get { return _myTabColor; }
			set
			{
				// Setting the same colour is ignored, which avoids redrawing the profile list on
				// every chat event. The tab's icon shows the colour.
				if (_myTabColor == value) return;
				_myTabColor = value;
				// Non-GUI profiles can have no tab page, so only the tab icon is skipped; the
				// profile list is still refreshed.
				if (MyTabPage != null) BotCore.SetTabColor(MyTabPage, value);
				BotCore.Main.UpdateProfiles();
			}
		}

		/// <summary>
		/// True while a realmcharacters request is being served. While it is set, realm information
		/// and socket messages stay out of chat, and the realm list and character list handlers
		/// answer automatically instead of opening RealmForm. A realm "Login Complete" message
		/// clears it.
		/// </summary>
		internal bool IsRealmCharacterRequest { get; set; }
        /// <summary>
        /// Numbers the timestamped news entries. It keeps counting across every news event in this
        /// instance.
        /// </summary>
        private int NewsCount { get; set; }
		public UserDatabaseList MyDatabase { get; set; }
        public ChannelDocument Channel { get; set; }
        public ChatDocument Chat { get; set; }
        public ChatDocument Whisper { get; set; }
        /// <summary>
        /// Set at construction. DayChanged prints this stored value, not the current clock.
        /// </summary>
        public DateTime CurrentDateTime { get; set; }
        /// <summary>
        /// Built in the constructor as Logs\&lt;ConfigFile&gt;.history under the process's current
        /// directory.
        /// </summary>
        public string HistoryFile { get; set; }
        #endregion

        /// <summary>
        /// Called when bot is unloaded.
        /// </summary>
        public void Dispose()
        {
            // The client is disconnected and the profile marked unloaded before the handlers are
            // detached. Detaching them keeps the client from calling back into this removed
            // instance.
            Con.Disconnect();
            Pro.IsLoaded = false;

            // Delegates
            Con.HandleBattleNetChatEvents-=ConHandleBattleNetChatEvents;
            Con.HandleBattleNetLogonEvents-=ConHandleBattleNetLogonEvents;
            Con.HandleSocketEvent-=ConHandleSocketEvent;
            Con.HandleBattleNetClanEvents-=ConHandleBattleNetClanEvents;
            Con.HandleBattleNetFriendEvents-=ConHandleBattleNetFriendEvents;
            Con.HandleBattleNetProfile-=ConHandleBattleNetProfile;
            Con.HandleMessageSentToBnet-=ConHandleMessageSentToBnet;
            Con.HandleRealmList -= ConHandleRealmList;
            Con.HandleRealmCharList -= ConHandleRealmCharList;
            Con.HandleRealmInformation -= ConHandleRealmInformation;
            Con.HandleCoreError -= ConHandleCoreError;
            Con.HandleMessageBox -= ConHandleMessageBox;
            Con.HandleNewsEvent -= ConHandleNewsEvent;
            // Unlike UnloadMe, this does not save chat history or remove the tab page.
            BotCore.Bots.Remove(this);
        }

        /// <summary>
        /// Plugins loaded for this profile. LoadPlugins adds to the list, LoadPlugins and
        /// ReloadPlugins remove from it, and IsPluginLoaded matches entries by Filename.
        /// </summary>
        public List<IPlugin> Plugins = new List<IPlugin>();

        public Bot(ProfileDatabase set)
        {
            Channel = new ChannelDocument(this);
            Whisper = new ChatDocument(this, BotCore.Main.Whisper);

            FilterQueue = new FilterQueue(this);
            Pro = set;
            // The path depends on the process working directory, not on the executable's location.
            HistoryFile = ConnectionFunctions.FormatDirectory(Environment.CurrentDirectory + @"\Logs\" + Pro.ConfigFile +
                            ".history");

            Chat = new ChatDocument(this);

            #region Chat History
            // If reloading history throws, the stack trace is written into the new chat view and
            // the history file is deleted, so the next start does not find the same file. Chat is
            // created just above because the catch block writes into it.
            try
            {
                if (File.Exists(HistoryFile))
                {
                    BotCore.LoadChatHistory(this);
                }
            }catch (Exception ex)
            {
                Chat.AddDirect(new ChatItem
                {
                    Time = DateTime.Now,
                    Id = ChatItemId.InternalMessage,
                    Instance = this,
                    Args = new object[] { Color.Red, "Chat history failed to reload " + Environment.NewLine + ex.StackTrace }
                });
                File.Delete(Environment.CurrentDirectory+@"\Logs\"+Pro.ConfigFile + ".history");
            }
            #endregion

            CurrentDateTime = DateTime.Now;

            Chat.Add(new ChatItem(ChatItemId.Information, Color.White, "Profile initialization: " + CurrentDateTime.ToLongDateString() + " - " + CurrentDateTime.ToLongTimeString()));
            // Chat and Channel both exist at this point, which the IsSelected setter needs.
            IsSelected = false;

            _tempRealmRequests = new List<CommandRequestVariables>();
			MyMenus = new ToolStripMenuItem();
            PluginMenu = new ToolStripMenuItem();

            Commands = new Dictionary<string, ParseCommand>();
			CommandFlags = new Dictionary<string, DbFlags>();
			CommandHelp = new Dictionary<string, string>();
			// The client gets the profile's connection settings. Each client event below is routed
			// to one Con* handler, and handlers that open windows marshal onto BotCore.Main with
			// Invoke.
			Con = new BattleNetClient(set.ConnectionSettings);
            Con.HandleBattleNetChatEvents += ConHandleBattleNetChatEvents;
            Con.HandleBattleNetFriendEvents +=  ConHandleBattleNetFriendEvents;
            Con.HandleBattleNetLogonEvents +=  ConHandleBattleNetLogonEvents;
            Con.HandleSocketEvent +=  ConHandleSocketEvent;
            Con.HandleBattleNetProfile +=  ConHandleBattleNetProfile;
			Con.HandleMessageSentToBnet += ConHandleMessageSentToBnet;
            Con.HandleRealmList += ConHandleRealmList;
            Con.HandleRealmCharList += ConHandleRealmCharList;
            Con.HandleRealmInformation += ConHandleRealmInformation;
            Con.HandleCoreError += ConHandleCoreError;
            Con.HandleBattleNetClanEvents += ConHandleBattleNetClanEvents;
            Con.HandleMessageBox += ConHandleMessageBox;
            Con.HandleNewsEvent += ConHandleNewsEvent;
            Con.HandleUserFiltered += ConHandleUserFiltered;
            Con.HandleSaveEvent += ConHandleSaveEvent;

            // AddCommand uses Dictionary.Add, so registering a name that already exists, in either
            // case, throws. Aliases get their own CommandFlags entry, which is why every alias is
            // registered with the same flags.
            AddCommand("whisper", DbFlags.Owner | DbFlags.No_View, HandleWhisper);
            AddCommand("aw", DbFlags.Owner | DbFlags.No_View, HandleWhisper);
			AddCommand("reloadplugins", DbFlags.Admin | DbFlags.No_View, HandleReloadPlugins);
			AddCommand("rp", DbFlags.Admin | DbFlags.No_View, HandleReloadPlugins);
			AddCommand("realmcharacters", DbFlags.Admin | DbFlags.No_View, HandleViewRealmCharacters);
			AddCommand("reload", DbFlags.Admin | DbFlags.No_View, HandleReloadSettings);
			AddCommand("timestamp", DbFlags.Admin | DbFlags.No_View, HandleTimeStamp);
			AddCommand("packetjoin", DbFlags.Admin | DbFlags.No_View, HandlePacketJoin);
			AddCommand("createclan", DbFlags.Admin | DbFlags.No_View, HandleClanInviteMultiple);
			AddCommand("ver", DbFlags.Template | DbFlags.No_View, HandleAbout);
			AddCommand("version", DbFlags.Template | DbFlags.No_View, HandleAbout);
			AddCommand("about", DbFlags.Template | DbFlags.No_View, HandleAbout);
			AddCommand("build", DbFlags.Template | DbFlags.No_View, HandleAbout);
			AddCommand("clear", DbFlags.Admin | DbFlags.No_View, HandleClearChat);
			AddCommand("plugins", DbFlags.Template | DbFlags.No_View, HandlePlugins);
			AddCommand("r", DbFlags.Admin | DbFlags.No_View, HandleWhisperReply);

        }

        /// <summary>
        /// Prints CurrentDateTime, so the caller has to update that property first for the line to
        /// show the new date.
        /// </summary>
        public void DayChanged()
        {
            Chat.Add(new ChatItem(ChatItemId.Information, Color.Green, "Date Update, it is now : " + CurrentDateTime.ToLongDateString() + " - " + CurrentDateTime.ToLongTimeString()));
        }
        /// <summary>
        /// Permission is checked with the original location, and then the location is forced to
        /// DoNotWhisper. This makes Respond send the prepared "/w" text unchanged, without wrapping
        /// it in a second whisper. For example, "r hi" with LastWhisper "Ann" sends "/w Ann hi".
        /// </summary>
        private void HandleWhisperReply(string command, UserItem u, string message, CommandLocation @from)
        {
            if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
            @from = CommandLocation.DoNotWhisper;
            Respond(u, "/w " + LastWhisper + " " + message, @from);
        }

        /// <summary>
        /// Sends a count line and then one line per plugin, each through Respond with the same
        /// location. In a channel that can be several messages.
        /// </summary>
        private void HandlePlugins(string command, UserItem u, string message, CommandLocation @from)
        {
            if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
            Respond(u, string.Format("Loaded Plugins: {0}", Plugins.Count), from);
            foreach (var i in Plugins) Respond(u, "Plugin: " + i.Name + ", by " + i.Author + ", url: " + i.URL + " ", from);
        }

        private void ConHandleSaveEvent(BattleNetClient client)
        {
            // A save is queued only when the span ToTimeSpan gives between _lastSave and now is
            // longer than 20000 ms plus 10 ms per user in the profile's user list. With 500 users
            // the window is 25000 ms. Calls inside the window are dropped, not deferred.
            if (_lastSave.ToTimeSpan(DateTime.Now).TotalMilliseconds <= 20000 + Pro.ConnectionSettings.UserList.Users.Count * 10) return;
            _lastSave = DateTime.Now;
            // The save itself is handed to FileManager's queue, so this handler does no file work.
            FileManager.Enqueue(new FileUserProfileItem(Pro));
        }

        /// <summary>
        /// After the chat is cleared, both views are regenerated so the display matches the emptied
        /// data.
        /// </summary>
        private void HandleClearChat(string command, UserItem u, string message, CommandLocation @from)
        {
            if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
            Chat.Clear();
            Chat.RegenerateData();
            Channel.RegenerateData();
        }

		private void HandleAbout(string command, UserItem u, string message, CommandLocation @from)
		{
			if (CanDoCommand(u.User.Name, CommandFlags[command], from))
			{
				Respond(u, Functions.BotVersion + " by Selterio", from);
			}
		}
        /// <summary>
        /// Users who pass CanDoCommand for the combined Admin, Operator and BNLogon flags get
        /// LockFilterStatus(false) before their flags event is queued. CanDoCommand is given
        /// CommandLocation.Channel so that the database lookup always runs.
        /// </summary>
        private void ConHandleUserFiltered(object sender, UserItem user)
        {
            if (CanDoCommand(user.User.Name, DbFlags.Admin | DbFlags.Operator | DbFlags.BNLogon,CommandLocation.Channel))
            {
                user.LockFilterStatus(false);
            }
            FilterQueue.Enqueue(new FilterEventFlags(user));
        }

		private void HandleClanInviteMultiple(string command, UserItem u, string message, CommandLocation @from)
		{
			if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
			if (string.IsNullOrEmpty(message)) return;
			var clan = new BattleNetClanInviteMultiple();
			// The expected format is "user1 user2 ...;TAG;Clan Name". The split uses at most 3
			// parts, so the clan name may itself contain ';'. CommandParse does not split this
			// command's line on ';'.
			string[] commandPart = message.Split(";".ToCharArray(), 3);
			// Users are split on single spaces. "a b;TAG;My Clan" gives Users ["a","b"], ClanTag
			// "TAG" and ClanName "My Clan". Two spaces in a row produce an empty name entry.
			clan.Users = commandPart[0].Split(" ".ToCharArray());
			clan.ClanTag = commandPart[1];
			clan.ClanName = commandPart[2];
			Con.CreateClan(clan);
		}

		/// <summary>
		/// The argument is either "channel" or "flags,channel". "0,Lobby" sends flags 0 and channel
		/// "Lobby". "x,Lobby" fails to parse, so flags go back to 2 and the whole "x,Lobby" is used
		/// as the channel name. The reset is needed because TryParse writes 0 on failure.
		/// </summary>
		private void HandlePacketJoin(string command, UserItem u, string message, CommandLocation @from)
		{
			if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
			if (string.IsNullOrEmpty(message)) return;
			int flags = 2;
			if (message.Contains(","))
			{
				var commandPart = message.Split(new[] { ',' }, 2);
				if (int.TryParse(commandPart[0], out flags))
				{
					message = commandPart[1];
				}
				else
				{
					flags = 2;
				}
			}
			// The SID_JOINCHANNEL body is a 32-bit flags value followed by the null-terminated
			// channel name, queued on the Battle.net connection.
			var dataPacket = new DataBuffer();
			dataPacket.InsertInt32(flags);
			dataPacket.InsertCString(message);
			Con.EnqueueBnetPacket(BattleNetPacketID.SID_JOINCHANNEL, dataPacket);
		}
        /// <summary>
        /// Each entry gets a blank separator line, then a numbered heading only when its timestamp
        /// has more than one tick, then one gray line per '\n'-separated line of text. The loop
        /// count comes from TotalEntries, not from the length of Entries.
        /// </summary>
        private void ConHandleNewsEvent(object sender, NewsEventArgs e)
        {
            for (int a = 0; a != e.TotalEntries; a++)
			{
				NewsEntry entry = e.Entries[a];
				Chat.Add(new ChatItemBattleNetNews(this, Color.DodgerBlue, ""));
				if(entry.Timestamp.Ticks>1)
					Chat.Add(new ChatItemBattleNetNews(this, Color.Turquoise, string.Format("News entry {0} on {1} {2}", NewsCount++, entry.Timestamp.ToLongDateString(), entry.Timestamp.ToLongTimeString())));
			    string[] news = entry.News.Split("\n".ToCharArray());
				foreach (string s in news)
				{
				        Chat.Add(new ChatItemBattleNetNews(this, Color.Gray, s));
				}
			}
        }

        private void ConHandleMessageBox(int style, string text, string caption)
        {
            // Values above 5 fall back to 0, which is MessageBoxButtons.OK; 0 to 5 cover OK
            // through RetryCancel. Invoke is synchronous and the box is modal, so the calling
            // thread waits until the user closes it.
            if (style > 5) style = 0;
            BotCore.Main.Invoke(new MethodInvoker(() => MessageBox.Show(text, caption, (MessageBoxButtons)style)));
        }

        private void ConHandleCoreError(Exception ex)
        {
            Chat.Add(new ChatItemError(this, ex.Message));
        }

        /// <summary>
        /// Both dictionaries are keyed by ToUpper. A duplicate name throws on the first Add, before
        /// either dictionary changes, so the two stay in step.
        /// </summary>
        public void AddCommand(string commandName, DbFlags flags, ParseCommand commandCallBack)
        {
            Commands.Add(commandName.ToUpper(), commandCallBack);
        	CommandFlags.Add(commandName.ToUpper(), flags);
        }

        /// <summary>
        /// Dictionary.Remove ignores missing keys, so removing an unknown command does nothing.
        /// </summary>
        public void RemoveCommand(string commandName)
        {
			var command = commandName.ToUpper();
			Commands.Remove(command);
			CommandFlags.Remove(command);
        }

        /// <summary>
        /// During a character request, realm chatter stays out of chat. "Login Complete" saves the
        /// profile on the UI thread and ends request mode. "Login Accepted" during a request makes
        /// the client pick the character again.
        /// </summary>
        private void ConHandleRealmInformation(string message)
        {
            if(!IsRealmCharacterRequest)
                Chat.Add(new ChatItemInformation(this, "(REALM) " + message));

            if (message.Contains("Login Complete"))
            {
                BotCore.Main.Invoke(new MethodInvoker(() => BotCore.SaveProfile(Pro)));
                IsRealmCharacterRequest = false;
            }

            if(message.Contains("Login Accepted") && IsRealmCharacterRequest)
            {
                Con.RealmRepickCharacter();
            }
        }

        /// <summary>
        /// In request mode with a saved character, the oldest queued request is answered with one
        /// line per character. An example line is "(REALM) [game] Name a lvl 80 Class expires (time
        /// | date)". With an empty queue nothing is sent. In request mode without a saved
        /// character, the form opens and the request stays queued.
        /// </summary>
        private void ConHandleRealmCharList(List<CharacterItem> characterList)
        {
            if(IsRealmCharacterRequest && !string.IsNullOrEmpty(Pro.ConnectionSettings.SavedRealmCharacter))
            {
                if (_tempRealmRequests.Count == 0) return;
                CommandRequestVariables request = _tempRealmRequests[0];
                    _tempRealmRequests.RemoveAt(0);

                foreach (CharacterItem character in characterList)
                {
                    Respond(request.UserItem,
                            string.Format("(REALM) [{5}] {0} a lvl {1} {2} expires ({3} | {4})",
                                          character.Name, character.Level, character.D2CharacterClass,
                                          character.Expires.ToLongTimeString(), character.Expires.ToShortDateString(), character.Game),
                            request.CommandLocation);
                }
            }
            else
            {
                BotCore.Main.Invoke(new MethodInvoker(() =>
                {
                    var form = new RealmForm(this, characterList);
                    form.Show();
                    // The form is shown first and then moved. Its position is
                    // BotCore.CurrentMousePoint offset by the main window's location, the same
                    // placement every pop-up in this class uses.
                    form.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
                }));
            }

        }

        /// <summary>
        /// During a character request with a saved realm, that realm is selected without any UI. In
        /// every other case the user picks a realm in RealmForm on the UI thread.
        /// </summary>
        private void ConHandleRealmList(List<RealmServerItem> realmList)
        {
            if (IsRealmCharacterRequest && !string.IsNullOrEmpty(Pro.ConnectionSettings.SavedRealm))
            {
                Con.SelectRealm(Pro.ConnectionSettings.SavedRealm);
            }
            else
            {
                BotCore.Main.Invoke(new MethodInvoker(() =>
                {
                    var form = new RealmForm(this, realmList);
                    form.Show();
                    form.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
                }));
            }

        }

        /// <summary>
        /// Messages that do not begin with "/" are echoed into chat as the bot's own talk: "hello"
        /// is echoed, "/w x hi" is not. Either way the bot is marked active in the channel list.
        /// </summary>
        private void ConHandleMessageSentToBnet(string message)
        {
			if (message.Substring(0, 1) != "/")
			{
				Chat.Add(new ChatItemUserTalk(this, new UserItem(new BattleNetFormatUser(Con.UniqueUserName, 0, BattleNetUserFlags.Normal, new byte[0])), message));
			}
            Channel.SetActive(Con.UniqueUserName);
        }

        /// <summary>
        /// Standard requests open a profile window. Logon requests print the account's creation,
        /// last logon, last logoff and total time logged. Other request types are ignored.
        /// </summary>
        private void ConHandleBattleNetProfile(BattleNetProfile userprofile)
        {
            switch (userprofile.ProfileType)
            {
                case BattleNetProfileRequestType.Standard:
                    ShowProfile(userprofile);
                    break;
                case BattleNetProfileRequestType.UserLogon:
                    Chat.Add(new ChatItemBattleNetLogonInformation(this, "Account Created: " + userprofile.AccountCreated.ToLongDateString() + " " + userprofile.AccountCreated.ToLongTimeString()));
                    Chat.Add(new ChatItemBattleNetLogonInformation(this, "Account Last Logon: " + userprofile.LastLogon.ToLongDateString() + " " + userprofile.LastLogon.ToLongTimeString()));
                    Chat.Add(new ChatItemBattleNetLogonInformation(this, "Account Last Logoff Created: " + userprofile.LastLogoff.ToLongDateString() + " " + userprofile.LastLogoff.ToLongTimeString()));
                    Chat.Add(new ChatItemBattleNetLogonInformation(this, "Total Time Logged: " + userprofile.TotalTimeLogged.ToReadableString()));
                    break;
            }
        }
       
        /// <summary>
        /// Socket messages stay out of chat during a character request and for the Core service.
        /// Only BNET events change the tab colour: yellow while connecting, red when disconnected.
        /// </summary>
        private void ConHandleSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message)
        {
            if (!IsRealmCharacterRequest && sck != ServiceType.Core)
            {
                Chat.Add(new ChatItemSocketEvents(this, sck, sckEvent, message));
            }
			switch (sckEvent)
			{
				case SocketEvent.Connecting:
                    if (sck == ServiceType.BNET) MyTabColor = TabColors.Yellow;
					break;
				case SocketEvent.Disconnected:
					if (sck == ServiceType.BNET) MyTabColor = TabColors.Red;
					break;
                default:
                    break;
			}
        }

        /// <summary>
        /// On LoginSuccess the elapsed time since Con.ConnectionRequestedTime is printed in
        /// milliseconds; a request made 1.5 s earlier prints "Connection Time: 1500ms". The tab
        /// then turns green.
        /// </summary>
        private void ConHandleBattleNetLogonEvents(string user, BattleNetLoginEventID evt, string info)
        {
            Chat.Add(new ChatItemBattleNetConnectionEvents(this, evt, info));
            if (evt == BattleNetLoginEventID.LoginSuccess)
            {
                Chat.Add(new ChatItemInformation(this, string.Format("Connection Time: {0}ms", new TimeSpan(DateTime.Now.Ticks - Con.ConnectionRequestedTime.Ticks).TotalMilliseconds)));
                MyTabColor = TabColors.Green;
            }
        }

        /// <summary>
        /// The chat line is prefixed with the plugin name. The colour goes only to
        /// EventPluginMessage subscribers, not to the chat line. Subscriber exceptions are
        /// swallowed so that a failing listener does not break the plugin's call.
        /// </summary>
        public void AddChat(IPlugin plug, Color color, string text)
        {
            Chat.Add(new ChatItemInternalMessage(this, "[" + plug.Name + "] " + text));
            try
            {
                if (EventPluginMessage != null) EventPluginMessage(plug, color, text);
            }
            catch{}
        }

        /// <summary>
        /// Whispers and talk go through command handling before anything reaches the views.
        /// LastWhisper is set after that step, so an "r" sent inside a whisper replies to the
        /// previous whisperer. Every chat event then marks the tab green before the GUI routing
        /// runs.
        /// </summary>
        private void ConHandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o)
        {
            switch (evt)
            {
                case BattleNetChatEventID.Whisper:
                    // o[0] = UserItem
                    // o[1] = user message
                    HandleCommand(((UserItem)o[0]), (string)o[1], CommandLocation.Whisper);
                    LastWhisper = ((UserItem)o[0]).User.Name;
                    break;
                case BattleNetChatEventID.Talk:
                    // o[0] = UserItem
                    // o[1] = user message
                    // o[2] = filtered?
                    HandleCommand((UserItem)o[0],(string)o[1], CommandLocation.Channel);
                    break;
            }
            // The MyTabColor setter ignores a repeated value, so this costs nothing on most
            // events.
            MyTabColor = TabColors.Green;
            HandleGuiBattleNetChatEvents(evt, o);
        }

        public void AddChat(string name, string message)
        {
            AddChat(name, new HttpItemLinkArgs(this, message, null){UseQueue = false});
        }

        public void AddChat(string name, HttpItemLinkArgs args)
        {

        }

        public void SetAllIdleUsers()
        {
            Channel.SetAllUsersIdle();
        }

        /// <summary>
        /// The speaker is marked active. A message that mentions "@" plus the bot's name is also
        /// copied to the whisper view, and both the name as RemoveRealm returns it and the full
        /// unique name are tried, lowercased. Every message still goes to Chat.
        /// </summary>
        public void HandleTalk(UserItem item, string message, bool filtered)
        {
            Channel.SetActive(item.User.Name);
            if (message.ToLower().Contains("@" + ConnectionFunctions.RemoveRealm(Con.UniqueUserName.ToLower()))
             || message.ToLower().Contains("@" + Con.UniqueUserName.ToLower()))
                Whisper.Add(new ChatItemUserTalk(this, item, BattleNetChatEventID.Talk, message, false));
            Chat.Add(new ChatItemUserTalk(this, item, BattleNetChatEventID.Talk, message));
        }

        /// <summary>
        /// Same handling as HandleTalk, tagged as an emote for both views.
        /// </summary>
        public void HandleEmote(UserItem item, string message, bool filtered)
        {
            Channel.SetActive(item.User.Name);           
            if (message.ToLower().Contains("@" + ConnectionFunctions.RemoveRealm(Con.UniqueUserName.ToLower()))
             || message.ToLower().Contains("@" + Con.UniqueUserName.ToLower()))
                Whisper.Add(new ChatItemUserTalk(this, item, BattleNetChatEventID.Emote, message, false));
            Chat.Add(new ChatItemUserTalk(this, item, BattleNetChatEventID.Emote,message));
        }

        /// <summary>
        /// Formats the text with string.Format and forwards to Respond(UserItem, string,
        /// CommandLocation).
        /// </summary>
        public void Respond(UserItem u, CommandLocation from, string format, params object[] objs)
        {
           Respond(u, string.Format(format, objs), from);
        }

        public void Respond(IPlugin plug, UserItem u, CommandLocation from, string format, params object[] objs)
        {
            Respond(plug, u, string.Format(format, objs), from);
        }

        /// <summary>
        /// Botnet is treated as DoNotWhisper. InBot goes to AddChat in gold, which prefixes the
        /// plugin name and raises EventPluginMessage. AlwaysWhisper overrides Channel and Whisper
        /// and wraps the text as "/w &lt;name&gt; text", with the name formatted by MyDatabase.
        /// DoNotWhisper sends the text raw.
        /// </summary>
        public void Respond(IPlugin plug, UserItem u, string message, CommandLocation from)
        {
            if (from == CommandLocation.Botnet) from = CommandLocation.DoNotWhisper;
			if (from == CommandLocation.InBot)
			{
				AddChat(plug, Color.Gold, message);
				return;
			}
			else if (Pro.BotSettings.AlwaysWhisper && from != CommandLocation.DoNotWhisper)
            {
                Con.EnqueueMessage("/w " + MyDatabase.FormatUserName(u.User.Name) + " " + message);
            }
            else if (from == CommandLocation.Channel)
            {
                Con.EnqueueMessage(message);
            }
			else if (from == CommandLocation.Whisper)
            {
                Con.EnqueueMessage("/w " + MyDatabase.FormatUserName(u.User.Name) + " " + message);
            }
			else if (from == CommandLocation.DoNotWhisper)
			{
				Con.EnqueueMessage(message);
			}
        }

        /// <summary>
        /// Same routing as the plugin overload, except that InBot output goes into chat prefixed
        /// "[Console]". With AlwaysWhisper on, a reply to "ann" from a channel becomes "/w " +
        /// MyDatabase.FormatUserName("ann") + " " + text.
        /// </summary>
        public void Respond(UserItem u, string message, CommandLocation from)
        {
			if (@from == CommandLocation.Botnet) @from = CommandLocation.DoNotWhisper;
            if (@from == CommandLocation.InBot)
            {
                Chat.Add(new ChatItemInternalMessage(this, "[Console] " + message));
            }
            else if (Pro.BotSettings.AlwaysWhisper && @from != CommandLocation.DoNotWhisper)
            {
                Con.EnqueueMessage("/w " + MyDatabase.FormatUserName(u.User.Name) + " " + message);
            }
            else if (from == CommandLocation.Channel)
            {
                Con.EnqueueMessage(message);
            }
            else if (from == CommandLocation.Whisper)
            {
                Con.EnqueueMessage("/w " + MyDatabase.FormatUserName(u.User.Name) + " " + message);
            }
            else if (from == CommandLocation.DoNotWhisper)
            {
                Con.EnqueueMessage(message);
            }
        }

        /// <summary>
        /// Join, leave and show always update the channel list. A chat line is added only when
        /// ShowJoinsAndLeaves is on.
        /// </summary>
        public void HandleLeave(UserItem item)
        {
            Channel.Remove(item);
            if (Pro.BotSettings.ShowJoinsAndLeaves) Chat.Add(new ChatItemUserLeave(item));
        }
        public void HandleJoin(UserItem item)
        {
            Channel.Add(new ChannelItem(item));
            if (Pro.BotSettings.ShowJoinsAndLeaves) Chat.Add(new ChatItemUserJoin(this, item));
        }
        public void HandleShown(UserItem item)
        {
            Channel.Add(new ChannelItem(item));
            if (Pro.BotSettings.ShowJoinsAndLeaves) Chat.Add(new ChatItemUserShow(this, item, BattleNetChatEventID.ShowUser));
        }
        /// <summary>
        /// Replaces the user's channel entry with a fresh ChannelItem built from the updated
        /// UserItem.
        /// </summary>
        public void HandleFlags(UserItem item)
        {
            Channel.Update(new ChannelItem(item));
        }

        /// <summary>
        /// Routes each chat event to the views or the FilterQueue. The argument layout depends on
        /// the event: for most, o[0] is the user, and for channel and information events, o[3] is
        /// the text.
        /// </summary>
        private void HandleGuiBattleNetChatEvents(BattleNetChatEventID evt, params object[] o)
        {
            switch (evt)
            {
                case BattleNetChatEventID.Talk:
                    {
                        var user = (UserItem)o[0];
                        if (CanDoCommand(user.User.Name, DbFlags.Admin | DbFlags.Operator | DbFlags.BNLogon,CommandLocation.Channel))
                        {
							user.LockFilterStatus(false);
                        }
                        // Talk is queued for filtering only when filters are off or the user is
                        // not filtered, so lines from filtered users are not queued while filters
                        // are on. o[2] is the filtered flag from the client.
                        if (!Pro.BotSettings.Filters || !user.IsFiltered)
                            FilterQueue.Enqueue(new FilterEventTalk(user, (string)o[1], (bool)o[2]));
                        break;
                    }
                case BattleNetChatEventID.Emote:
                    {
                        var user = (UserItem)o[0];
                        if (CanDoCommand(user.User.Name, DbFlags.Admin | DbFlags.Operator | DbFlags.BNLogon,CommandLocation.Channel))
                        {
							user.LockFilterStatus(false);
                        }
                        if (!Pro.BotSettings.Filters || !user.IsFiltered) FilterQueue.Enqueue(new FilterEventEmote(user, (string)o[1], (bool)o[2]));
                        break;
                    }
                case BattleNetChatEventID.Whisper:
                    // o[0] = UserItem
                    // o[1] = user message
                    var item = (UserItem)o[0];
                    Whisper.Add(new ChatItemUserWhisper(this, item, BattleNetChatEventID.Whisper, (string) o[1]));
                    break;
                case BattleNetChatEventID.WhisperSent:
                    // o[0] = BattleNetFormatUser
                    // o[1] = user message
                    var sentUser = (BattleNetFormatUser)o[0];
                    Whisper.Add(new ChatItemUserWhisper(this, new UserItem(sentUser), BattleNetChatEventID.WhisperSent, (string) o[1]));
                    break;
                // The order matters: the channel header is refreshed for a selected GUI profile,
                // the profile list is updated, the filter queue is told about the switch, and only
                // then are the user list and LastUser cleared. o[3] is the channel name and o[1]
                // its flags.
                case BattleNetChatEventID.ChannelJoined: // User Joined CHANNEL o[3]

                    if(IsSelected && Pro.BotSettings.GUI )
                        Channel.SetChannelInformation();
                    BotCore.Main.UpdateProfiles();
                    FilterQueue.SwitchedChannels();
                    Channel.Clear();
                    LastUser = null;
                    Chat.Add(new ChatItemJoinedChannel((string)o[3], (BattleNetChannelFlags)o[1]));
                    break;
                // Leaves are queued to the FilterQueue rather than removed from the channel list
                // here.
                case BattleNetChatEventID.Leave: // User Left CHANNEL o[0] = UserItem
                    var un = (UserItem) o[0];
                    FilterQueue.Enqueue(new FilterEventLeave(un));
                    break;
                // The privilege check here leaves out BNLogon, unlike talk. Shown users are added
                // straight to the channel list, while joins go through the FilterQueue.
                case BattleNetChatEventID.ShowUser: // showsuser
                    var sh = (UserItem) o[0];
                    if (CanDoCommand(sh.User.Name, DbFlags.Admin | DbFlags.Operator,CommandLocation.Channel))
                    {
                        sh.LockFilterStatus(false);
                    }
                    HandleShown((UserItem) o[0]);
                    break;
                case BattleNetChatEventID.Join: // User Joined CHANNEL o[0] = UserItem
                    var use = (o[0] as UserItem);
                    if (CanDoCommand(use.User.Name, DbFlags.Admin | DbFlags.Operator,CommandLocation.Channel))
                    {
                        use.LockFilterStatus(false);
                    }
                    FilterQueue.Enqueue(new FilterEventJoin(use));
                    break;
                case BattleNetChatEventID.UserFlags:
                    // o[0] = UserItem
                    var usr = (UserItem) o[0];
                    FilterQueue.Enqueue(new FilterEventFlags(usr));
                    break;
                // Ban lines are counted first. One is hidden when it contains "was banned by",
                // ShowBans is off, and its last word, lowercased with parentheses and periods
                // trimmed, is in BanFilters. For "Foo was banned by MyBot.", the word "mybot" is
                // checked. The break leaves the switch, skipping the chat line but not the tab
                // update below.
                case BattleNetChatEventID.InformationEvent:
                    // o[3] = Message
                    {
                        var message = (string)o[3];
                        var contains = message.ToLower().Contains("was banned by");
                        if (contains)
                            BanCount++;
                        string name = message.ToLower().Split(new []{' '}).LastOrDefault();
                        if (name != null && Functions.GlobalConfig.BanFilters.Contains(name.Trim('(', ')', '.')) && contains && !Pro.BotSettings.ShowBans)
                        {
                            break;
                        }
                    }
                    Chat.Add(new ChatItemInformation(this, (string)o[3]));
                    break;
                case BattleNetChatEventID.ErrorEvent:
                    // o[3] = Message
                    Chat.Add(new ChatItemError(this, (string)o[3]));
                    break;
                // Any other event shows o[3] as information, so every event reaching this branch
                // must carry at least four arguments.
                default:
                    // o[3] = Message
                    Chat.Add(new ChatItemInformation(this, (string)o[3]));
                    break;
            }
            // GUI profiles set the tab icon directly through BotCore, bypassing MyTabColor, so
            // neither _myTabColor nor the profile list changes here.
            if (Pro.BotSettings.GUI)
            {
                BotCore.SetTabColor(MyTabPage, TabColors.Green);
            }
        }
         
        /// <summary>
        /// Friend events touch the shared list panel only for a selected GUI profile.
        /// SID_FRIENDSLIST rebuilds the whole list from Con.FriendsList; position and update events
        /// share one branch.
        /// </summary>
        private void ConHandleBattleNetFriendEvents(BattleNetPacketID evt, params object[] o)
        {
            switch (evt)
            {
                case BattleNetPacketID.SID_FRIENDSPOSITION:
                case BattleNetPacketID.SID_FRIENDSUPDATE:
                    // o[0] = BattleNetFriendUser
                    if (Pro.BotSettings.GUI && IsSelected)
                    {
                        BotCore.Main.Lists.UpdateUserToFriends((BattleNetFriendUser)o[0]);
                    }
                    break;
                case BattleNetPacketID.SID_FRIENDSLIST:
                    if (Pro.BotSettings.GUI && IsSelected)
                    {
                        BotCore.Main.Lists.CleanFriends();
                        if (Con.FriendsList != null)
                        {
                            foreach (BattleNetFriendUser t in Con.FriendsList)
                            {
                                BotCore.Main.Lists.AddUserToFriends(t);
                            }
                        }
                    }
                    break;
                case BattleNetPacketID.SID_FRIENDSREMOVE:
                    // o[0] = username
                    if (Pro.BotSettings.GUI && IsSelected)
                    {
                        BotCore.Main.Lists.RemoveUserFromFriends((string)o[0]);
                    }
                    break;
                case BattleNetPacketID.SID_FRIENDSADD:
                    // o[0] = BattleNetFriendUser
                    if (Pro.BotSettings.GUI && IsSelected)
                    {
                        BotCore.Main.Lists.AddUserToFriends((BattleNetFriendUser)o[0]);
                    }
                    break;
            }
        }

        /// <summary>
        /// The first matching rule wins: representative flag Aqua, PGL flag White, administrator
        /// flag Green, and the bot's own unformatted name White. Anyone else is Red when filtered
        /// and DarkGray otherwise.
        /// </summary>
        public Color ClientTextColor(UserItem u)
        {
            if ((u.User.Flags & BattleNetUserFlags.Blizzard_Representative) == BattleNetUserFlags.Blizzard_Representative)
            {
                return Color.Aqua;
            }
            if ((u.User.Flags & BattleNetUserFlags.PGL_Player) == BattleNetUserFlags.PGL_Player)
            {
                return Color.White;
            }
            if ((u.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
            {
                return Color.Green;
            }
            if (Con.UniqueUserName == u.User.UnformattedName)
            {
                return Color.White;
            }
            return u.IsFiltered ? Color.Red : Color.DarkGray;
        }

        /// <summary>
        /// Thresholds are checked from high to low: 650 gives Red, 520 DarkOrange, 450 Orange, 250
        /// Yellow, 160 Green, 120 YellowGreen and 50 LimeGreen. Exactly 0 gives White and negative
        /// values give DarkRed.
        /// </summary>
        public Color GetPingColor(int ping)
        {
            if (ping >= 600)
            {
                return Color.Red;
            }
            if (ping >= 500)
            {
                return Color.DarkOrange;
            }
            if (ping >= 400)
            {
                return Color.Orange;
            }
            if (ping >= 200)
            {
                return Color.Yellow;
            }
            if (ping >= 150)
            {
                return Color.Green;
            }
            if (ping >= 100)
            {
                return Color.YellowGreen;
            }
            if (ping >= 1)
            {
                return Color.LimeGreen;
            }
            if (ping == 0)
            {
                return Color.White;
            }
            if (ping < 0)
            {
                return Color.DarkRed;
            }
            return Color.HotPink;
        }

        /// <summary>
        /// Channel-list colour, with the first match winning: representative, operator,
        /// administrator, the bot itself (matched by Name), ignored, filtered, idle, and White
        /// otherwise.
        /// </summary>
        public Color ClientColor(UserItem user)
        {
            if (user.User.IsRepresentative)
            {
                return Color.Aqua;
            }
            if (user.User.IsOperator)
            {
                return Color.Gold;
            }
            if ((user.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
            {
                return Color.Green;
            }
            if (user.User.Name == Con.UniqueUserName)
            {
                return Color.SkyBlue;
            }
            if(user.User.IsIgnored)
            {
                return Color.Red;
            }
            if(user.IsFiltered)
            {
                return Color.Red;
            }
            if(user.IsIdle)
            {
                return Color.Gray;
            }
            return Color.White;
        }

        /// <summary>
        /// Chat-view variant of ClientColor. It has no ignored or idle rule and falls back to
        /// SandyBrown.
        /// </summary>
        public Color ClientColorChat(UserItem user)
        {
            if (user.User.IsRepresentative)
            {
                return Color.Aqua;
            }
            if (user.User.IsOperator)
            {
                return Color.Gold;
            }
            if ((user.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
            {
                return Color.Green;
            }
            if (user.User.Name == Con.UniqueUserName)
            {
                return Color.SkyBlue;
            }
            return user.IsFiltered ? Color.Red : Color.SandyBrown;
        }

        /// <summary>
        /// Invitation responses always open a form, and invite-multiple results are always printed.
        /// Every other clan event is applied only for a selected GUI profile. Member list and quit
        /// events clear the clan panel and rebuild it from Con.CurrentClan and Con.ClanList.
        /// </summary>
        private void ConHandleBattleNetClanEvents(BattleNetPacketID eventId, params object[] o)
        {
            switch (eventId)
            {
                case BattleNetPacketID.SID_CLANINVITATIONRESPONSE:
                    HandleClanInvite(o);
                    break;
                case BattleNetPacketID.SID_CLANMEMBERRANKCHANGE:
                    {
                        if (!IsSelected || !Pro.BotSettings.GUI) break;
                        var promotedUser = (BattleNetClanUser) o[0];

                        BotCore.Main.Lists.UpdateUserToClan(promotedUser);
                        // o[1] is the previous rank, promotedUser.Rank the new one, and o[2] the
                        // member who made the change.
                        Chat.Add(new ChatItemInformation(this, string.Format("Your clan rank has changed from ({0}) to ({1}) by {2}.", (BattleNetClanRank)o[1], promotedUser.Rank, o[2])));
                    }
                    break;
                case BattleNetPacketID.SID_CLANMEMBERREMOVED:
                    if (!IsSelected || !Pro.BotSettings.GUI) break;
                    BotCore.Main.Lists.RemoveUserFromClan(((BattleNetClanUser)o[0]).Name);
                    
                    break;
                case BattleNetPacketID.SID_CLANMEMBERSTATUSCHANGE:
                    if (!IsSelected || !Pro.BotSettings.GUI) break;
                    BotCore.Main.Lists.UpdateUserToClan((BattleNetClanUser)o[0]);    
                    break;
                case BattleNetPacketID.SID_CLANQUITNOTIFY: // o[0] = status; the client cleared CurrentClan and ClanList
                case BattleNetPacketID.SID_CLANMEMBERLIST:
                    if (!IsSelected || !Pro.BotSettings.GUI) break;
                    BotCore.Main.Lists.ClearClan();
                    BotCore.Main.Lists.SetClan(Con.CurrentClan);
                    if (Con.ClanList != null)
                    {
                        foreach (BattleNetClanUser u in Con.ClanList)
                        {
                            BotCore.Main.Lists.AddUserToClan(u);
                        }
                    }
                    break;
                case BattleNetPacketID.SID_CLANCREATIONINVITATION:
                    if (!IsSelected || !Pro.BotSettings.GUI) break;
                    HandleClanCreationInvite(o);                                
                    break;
                case BattleNetPacketID.SID_CLANINFO:
                    if (!IsSelected || !Pro.BotSettings.GUI) break;
                    Chat.Add(new ChatItemInformation(this, string.Format("Your Clan {0} Information: Rank ({1})", Con.CurrentClan, (BattleNetClanRank)o[0])));
                    break;
                case BattleNetPacketID.SID_CLANINVITEMULTIPLE:
                    {
                        Chat.Add(new ChatItemInformation(this, string.Format("Clan Invite Multiple Result {0}",(BattleNetClanCreationResponse)o[0])));
                        // Failed user names are listed only when the result is Failed, and o[1]
                        // then holds them.
                        if((BattleNetClanCreationResponse)o[0] != BattleNetClanCreationResponse.Failed) break;
                        foreach(var user in (List<string>)o[1])
                            Chat.Add(new ChatItemInformation(this, "Failed user: " + user));
                    }break;
            }
        }

       
        /// <summary>
        /// A null trigger turns off all command handling, including "?trigger". An empty trigger
        /// still lets "?trigger" answer and still allows the "\\" and bot-name prefixes.
        /// </summary>
        private void HandleCommand(UserItem user, string message, CommandLocation receivedFrom)
        {
            if (Pro.BotSettings.Trigger == null) return;
            // There is no return after the answer, so the message still goes through the prefix
            // checks below. With trigger "?", "?trigger" is also parsed as a command named
            // "trigger".
            if (message.ToLower().StartsWith("?trigger"))
            {
                if (receivedFrom == CommandLocation.InBot)
                    Chat.Add(string.IsNullOrEmpty(Pro.BotSettings.Trigger) ? new ChatItemInternalMessage(this, "[Bot] I do not have a trigger and will not accept commands.") : new ChatItemInternalMessage(this, "[Bot] My trigger is " + Pro.BotSettings.Trigger));

                else if (MyDatabase.CanUser(user.User.Name, DbFlags.Template | DbFlags.No_View))
                    Respond(user, string.IsNullOrEmpty(Pro.BotSettings.Trigger)
                        ? "I do not have a trigger and will not accept commands."
                        : user.User.Name + " (" + MyDatabase.FindUser(user.User.Name).Flags.ToNormalizedString() + ") My trigger is " + Pro.BotSettings.Trigger, receivedFrom);

            }
            // The trigger match is case-sensitive: with trigger "." the message ". ver" becomes
            // "ver" after TrimStart. The second branch matches two literal backslashes, so "\\ver"
            // becomes "ver" with no trimming.
            if (Pro.BotSettings.Trigger.Length > 0 && message.StartsWith(Pro.BotSettings.Trigger))
            {
                CommandParse(user, receivedFrom, message.Substring(Pro.BotSettings.Trigger.Length).TrimStart());
            }
            else if (message.StartsWith("\\\\"))
            {
                CommandParse(user, receivedFrom, message.Substring(2));
            }
            else
            {
                // The name is lowercased and carries the server tag (Show_Realm_Always), so
                // a message like "mybot@tag reload" is stripped to "reload" before parsing.
                string botname = FormatUserName(Con.UniqueUserName, FormatUserNameType.Show_Realm_Always).ToLower();
                if (message.ToLower().StartsWith(botname))
                {
                    CommandParse(user, receivedFrom, message.Substring(botname.Length).TrimStart());
                }
            }
        }

        /// <summary>
        /// After the ';' split, a space separates the name from its argument, and a bare name gets
        /// a null argument: "timestamp HH:mm" calls the TIMESTAMP handler with "HH:mm". Parts are
        /// trimmed only at the front, so "ver; plugins" works. Unknown names are ignored silently.
        /// Handlers receive the upper-cased name, which matches the CommandFlags keys.
        /// </summary>
        public void CommandParse(UserItem user, CommandLocation commandLocation, string message)
        {
            // A ';' splits the line into several commands, each parsed in turn. For example,
            // "ver;plugins" runs HandleAbout and then HandlePlugins with the same user and
            // location. Because of this, a handler's argument can never contain ';' when it
            // arrives through this path, except createclan's, whose fields ';' separates.
            if (message.Contains(";") && !message.StartsWith("createclan ", StringComparison.OrdinalIgnoreCase))
            {
				foreach (string commandStuff in message.Split(";".ToCharArray())) CommandParse(user, commandLocation, commandStuff.TrimStart());
            } else if (message.Contains(" "))
            {
                string[] commandPart = message.Split(" ".ToCharArray(), 2);
                if (commandPart.Length >= 1 && Commands.ContainsKey(commandPart[0].ToUpper()))
                    Commands[commandPart[0].ToUpper()](commandPart[0].ToUpper(), user, commandPart[1], commandLocation);
            }else if(Commands.ContainsKey(message.ToUpper()))
				Commands[message.ToUpper()](message.ToUpper(), user, null, commandLocation);
            
        }

        /// <summary>
        /// Builds a new MyMenus on every call but reuses PluginMenu. Item Names are the keys
        /// MyMenusClick switches on, and check marks start from the saved settings. MenuChanged
        /// then tells the main form to pick up the new menu. LoadPlugins calls this at the end.
        /// </summary>
        public void CreateMenu()
        {
            // Plugin Menu
            PluginMenu.Text = "Plugins";
			var myClickHandler = new EventHandler(MyMenusClick);

			MyMenus = new ToolStripMenuItem
				{
					Name = "menuStripProfile",
					Text = "Profile",
				};

			MyMenus.DropDownItems.Add(PluginFunctions.NewToolMenu("User", TabProfileName, myClickHandler));
			MyMenus.DropDownItems.Add(new ToolStripSeparator());
			MyMenus.DropDownItems.Add(PluginFunctions.NewToolMenu("Connect", "Connect", Keys.F1, myClickHandler));
			MyMenus.DropDownItems.Add(PluginFunctions.NewToolMenu("Disconnect", "Disconnect", Keys.F2, myClickHandler));
			MyMenus.DropDownItems.Add(new ToolStripSeparator());
			MyMenus.DropDownItems.Add(PluginFunctions.NewToolMenu("DebugWindow", "Debug Window", myClickHandler));
			MyMenus.DropDownItems.Add(new ToolStripSeparator());

			ToolStripMenuItem display = new ToolStripMenuItem("Display");

			ToolStripMenuItem item = PluginFunctions.NewToolMenu("Filters", "Filters", myClickHandler, Pro.BotSettings.Filters);
			item.ShortcutKeys = Keys.F6;
			display.DropDownItems.Add(item);

			item = PluginFunctions.NewToolMenu("ShowFilters", "Show Filters", myClickHandler);
			item.ShortcutKeys = Keys.F7;
			display.DropDownItems.Add(item);

			display.DropDownItems.Add(PluginFunctions.NewToolMenu("Commands", "Commands", myClickHandler));

			display.DropDownItems.Add(PluginFunctions.NewToolMenu("ResetFilters", "Reset Filters", Keys.F8, myClickHandler));
			display.DropDownItems.Add(new ToolStripSeparator());

			item = PluginFunctions.NewToolMenu("Display-Joins-Leaves", "Display Joins And Leaves", myClickHandler, Pro.BotSettings.ShowJoinsAndLeaves);
			item.ShortcutKeys = Keys.J | Keys.Alt;
			display.DropDownItems.Add(item);

			item = PluginFunctions.NewToolMenu("Display-Bans", "Display Automated Bans", myClickHandler, Pro.BotSettings.ShowBans);
			item.ShortcutKeys = Keys.B | Keys.Alt;
			display.DropDownItems.Add(item);

			MyMenus.DropDownItems.Add(display);

			MyMenus.DropDownItems.Add(new ToolStripSeparator());
			MyMenus.DropDownItems.Add(PluginMenu);
			MyMenus.DropDownItems.Add(new ToolStripSeparator());
			MyMenus.DropDownItems.Add(PluginFunctions.NewToolMenu("Unload", "Unload", Keys.F10, myClickHandler));
			BotCore.Main.MenuChanged(this);
        }

        /// <summary>
        /// EventHandler-shaped so it can be attached to a control; it asks the main form to show
        /// this profile.
        /// </summary>
        internal void HandleShow(object sender, EventArgs e)
        {
            BotCore.Main.HandleProfilesClick(this);
        }

        /// <summary>
        /// Lowercases the name, removes the listed realm suffixes and both profile tags wherever
        /// they appear, drops '*' and turns '%' into spaces. For example, "Foo@USEast" becomes
        /// "foo".
        /// </summary>
        public string FormatForTagCheck(string data)
        {
			return data.ToLower()
				.Replace("@uswest", null)
				.Replace("@useast", null)
				.Replace("@asia", null)
				.Replace("@europe", null)
				.Replace("@lordaeron", null)
				.Replace("@azeroth", null)
				.Replace("@northrend", null)
				.Replace("@kalimdor", null)
				
				.Replace(Pro.ServerTag1.ToLower(), null)
				.Replace(Pro.ServerTag2.ToLower(), null)
				.Replace("*", null)
				.Replace("%", " ");
        }

        /// <summary>
        /// Only patterns with a leading or trailing '*' can match: "*abc*" tests Contains, "*abc"
        /// EndsWith and "abc*" StartsWith. Every '*' in the pattern is removed before the test. The
        /// pattern is only lowercased, while the name is also stripped of tags. For example, "*bot"
        /// matches "MyBot@Azeroth", because that is checked as "mybot".
        /// </summary>
        public bool WildCardCheck(string tag, string data)
        {
            var pattern = tag.ToLower();
            string name = FormatForTagCheck(data);
            if (pattern.StartsWith("*") && pattern.EndsWith("*"))
            {
                pattern = pattern.Replace("*", null);
                if (name.Contains(pattern)) return true;
            }
            else if (pattern.StartsWith("*"))
            {
                pattern = pattern.Replace("*", null);
                if (name.EndsWith(pattern)) return true;
            }
            else if (pattern.EndsWith("*"))
            {
                pattern = pattern.Replace("*", null);
                if (name.StartsWith(pattern)) return true;
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Console and botnet callers are always allowed. A user with a database entry is decided
        /// by entry.HasFlag(flags). Otherwise the flag set is split into its names, "Admin,
        /// No_View" becoming "Admin" and "No_View", and the users holding each flag are gathered.
        /// Entries whose name contains '*' are kept, and any pattern that WildCardCheck matches
        /// grants access.
        /// </summary>
        public bool CanDoCommand(string username, DbFlags flags, CommandLocation commandLocation)
        {
			if (commandLocation == CommandLocation.InBot || commandLocation == CommandLocation.Botnet) return true;
        	var entry = MyDatabase.FindUser(username);
			if (entry == null)
				return (from flag in flags.ToString().Replace(" ", null).Split(',')
				        from user in MyDatabase.FindUsersByFlag(MyDatabase.StringToFlags(flag))
				        where user.Username.Contains("*")
				        select user).Any(user => WildCardCheck(user.Username, username));
        	return entry.HasFlag(flags);
        }

        /// <summary>
        /// Dispatches on the Name that CreateMenu gave the item. Toggle items flip the setting,
        /// update the check mark and save the profile at once.
        /// </summary>
        private void MyMenusClick(object sender, EventArgs e)
        {
            var menu = ((ToolStripMenuItem)sender);
            switch (menu.Name)
            {
				case "Display-Bans":
					Pro.BotSettings.ShowBans = !Pro.BotSettings.ShowBans;
					menu.Checked = Pro.BotSettings.ShowBans;
					BotCore.SaveProfile(Pro);
					Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Show Bans: ({0})", Pro.BotSettings.ShowBans)));
					break;
                case "RealmRelog":
                    Pro.ConnectionSettings.SavedRealm = null;
                    Pro.ConnectionSettings.SavedRealmCharacter = null;
                    BotCore.SaveProfile(Pro);
                    Con.RealmReconnect();
                    break;
                case "Commands":
                    if (!Pro.BotSettings.GUI) break;
                    foreach (string key in Commands.Keys)
                    {
                        Chat.Add(new ChatItemInformation(this, "Command: " + key + ", Flags: " + CommandFlags[key].ToString().Replace(", ",null)));
                    }
                    break;
                // Writes one line per filtered user to Temp\<ConfigFile>.filters under the working
                // directory and opens it with notepad.exe unless running on Linux. CreateDirectory
                // does nothing when the folder already exists.
                case "ShowFilters":
                    var banList = Con.UserList.UsersBanned;
                    if (banList.Count > 0)
                    {
                        Directory.CreateDirectory("Temp");
                        Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Total Users ({0})", Con.UserList.Users.Keys.Count)));
                        Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Filters ({0})", banList.Count)));
                        Chat.Add(new ChatItemInformation(this, string.Format("[Messages Filtered] ({0}]", Con.MessagesFiltered)));
                        using (var tw = new StreamWriter(("Temp\\" + Pro.ConfigFile + ".filters").FormatDirectory()))
                        {
                            foreach (UserItem user in banList)
                            {
                                tw.WriteLine(user.ToString());
                            }
                        }
                        if (!ConnectionFunctions.IsLinux()) Process.Start("notepad.exe", "Temp\\" + Pro.ConfigFile + ".filters");
                    }
                    else
                    {
                        Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Total Users ({0})", Con.UserList.Users.Keys.Count)));
                        Chat.Add(new ChatItemInformation(this, "[Profile] No Filters."));
                    }
                    break;
                case "ResetFilters":
                    Con.UserList.ResetFilter();
                    Channel.ResetFilters();
                    break;
                case "Filters":
                    Pro.BotSettings.Filters = !Pro.BotSettings.Filters;
                    menu.Checked = Pro.BotSettings.Filters;
                    BotCore.SaveProfile(Pro);
                    Channel.ResetFilters();
                    Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Filters: ({0})", Pro.BotSettings.Filters)));
                    break;
                case "Display-Joins-Leaves":
                    Pro.BotSettings.ShowJoinsAndLeaves = !Pro.BotSettings.ShowJoinsAndLeaves;
                    menu.Checked = Pro.BotSettings.ShowJoinsAndLeaves;
                    BotCore.SaveProfile(Pro);
                    Chat.Add(new ChatItemInformation(this, string.Format("[Profile] Joins and Leaves: ({0})", Pro.BotSettings.ShowJoinsAndLeaves)));
                    break;
                case "User":
                    if (BotCore.ProfileManager == null) BotCore.ProfileManager = new ProfileManagerForm();
                    if (BotCore.ProfileManager.IsDisposed) BotCore.ProfileManager = new ProfileManagerForm();
                    BotCore.ProfileManager.Show();
                    BotCore.ProfileManager.SetDesktopLocation(BotCore.Main.Location.X, BotCore.Main.Location.Y);
                    BotCore.ProfileManager.SelectProfile(Pro);
                    break;
                // Ignored while the client is still initializing. The client's saved realm and
                // character are cleared so that a fresh connection asks again. When ServerTag1 is
                // empty, the icons file is processed before tags are known.
                case "Connect":
                    if (!Con.IsInitializing)
                    {
                        Chat.Add(new ChatItemInformation(this, "[BattleNetClient] Initializing connection..."));
                        Con.Settings.SavedRealm = string.Empty;
                        Con.Settings.SavedRealmCharacter = string.Empty;
                        Con.Connect();
                        if (Pro.ServerTag1 == "") Icons.ProcessIcons(Icons.ProcessType.Set, "Icons\\icons.bni");
                    }
                    else
                    {
                        Chat.Add(new ChatItemInformation(this, "[BattleNetClient] Already initializing connection, please wait!"));
                    }
                    break;
                // The channel list is emptied right away, without waiting for a channel event.
                case "Disconnect":
                    Con.Disconnect();
                    Channel.Clear();
                    break;
                case "DebugWindow":
                    ShowDebugWindow();
                    break;
                // Performs the same steps as UnloadMe.
                case "Unload":
                    BotCore.SaveChatHistory(this);
                    if (MyTabPage != null)
                        BotCore.Main.Tab.Controls.Remove(MyTabPage);
                    Con.Disconnect();
                    Pro.IsLoaded = false;
                    BotCore.Bots.Remove(this);
                    BotCore.Main.UpdateProfiles();
                    BotCore.Main.UnloadedNonGUI();
                    break;
            }
        }
        /// <summary>
        /// Saves chat history before anything else, then removes the tab, disconnects, marks the
        /// profile unloaded, leaves BotCore.Bots, refreshes the profile list and notifies the main
        /// form.
        /// </summary>
        public void UnloadMe()
        {
            BotCore.SaveChatHistory(this);
            if (MyTabPage != null)
                BotCore.Main.Tab.Controls.Remove(MyTabPage);
            Con.Disconnect();
            Pro.IsLoaded = false;
            BotCore.Bots.Remove(this);
            BotCore.Main.UpdateProfiles();
            BotCore.Main.UnloadedNonGUI();
        }

        public void ServerMatch()
        {
            // The server entry is found by address, compared case-insensitively. If none matches,
            // a "Manual" entry is built from the address itself.
            Server realm = ServerDatabase.Servers.Find(s => s.ServerIP.ToLower() == Pro.ConnectionSettings.bnet_server.ToLower()) ??
                           new Server(Pro.ConnectionSettings.bnet_server.ToLower(), Pro.ConnectionSettings.bnet_server.ToLower(), " ", " ", "Manual");

            // WAR3 and W3XP clients use the WAR3 tag as ServerTag1 and the legacy tag as
            // ServerTag2, and other clients swap them. ServerTag1 is the one that FormatUserName
            // appends.
            if (Pro.ConnectionSettings.client == BattleNetGame.WAR3 || Pro.ConnectionSettings.client == BattleNetGame.W3XP)
            {
                Pro.ServerTag1 = realm.WAR3Tag;
                Pro.ServerTag2 = realm.LegacyTag;
            }
            else
            {
                Pro.ServerTag2 = realm.WAR3Tag;
                Pro.ServerTag1 = realm.LegacyTag;
            }

            // GUI profiles get a tab created if needed and titled like TabProfileName, and the
            // method returns if ShowTab produced none. Non-GUI profiles have any existing tab
            // hidden.
            if (Pro.BotSettings.GUI)
            {
                if (MyTabPage == null) BotCore.ShowTab(this);

                if (MyTabPage == null) return;
                MyTabPage.Text = Functions.GlobalConfig.DisplayNameAndServerForProfile
                                     ? (Pro.ConnectionSettings.username + "@" + Pro.ConnectionSettings.bnet_server)
                                     : FormatUserName(Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
            }
            else
            {
                if (MyTabPage != null) BotCore.HideTab(this);
            }
        }

        /// <summary>
        /// Compares Filename with ordinal equality. The count check only skips the search on an
        /// empty list.
        /// </summary>
        public bool IsPluginLoaded(string filename)
        {
            return Plugins.Count != 0 && Plugins.Any(i => i.Filename == filename);
        }
        #region Bot Form Definitions
        // Begin Bot Form Definitions

        private void ShowProfile(BattleNetProfile profile)
        {
            // When called off the UI thread, the method runs itself again on the main form through
            // a synchronous Invoke and returns. The two clan form methods below follow the same
            // pattern.
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new MethodInvoker(() => ShowProfile(profile)));
                return;
            }
            var form = new BattlenetProfileForm(this, profile);
            form.Show();
            form.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
        }
 
        private void HandleClanInvite(params object[] o)
        {
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new MethodInvoker(() => HandleClanInvite(o)));
                return;
            }
            // Arguments are cast in the order the client raised them: the client, two integers and
            // two strings.
            var form = new AcceptClanInviteForm((BattleNetClient)o[0], (int)o[1], (int)o[2], (string)o[3], (string)o[4]);
            form.Show();
            form.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
        }

        private void HandleClanCreationInvite(params object[] o)
        {
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new MethodInvoker(() => HandleClanCreationInvite(o)));
                return;
            }
            var form = new AcceptClanInviteForm(Con, (BattleNetClanCreationArgs)o[0]);
            form.Show();
            form.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
        }

        // End Bot Form Definitions
        #endregion
        public bool IsCommand(string message)
        {
            string argument = null;
            if (!message.StartsWith("/")) return false;
            string Command;
            var separator = " ".ToCharArray();
            if (message.Contains(' '.ToString(CultureInfo.InvariantCulture)))
            {
                string[] commandPart = message.Split(separator, 2);
                if (commandPart.Length == 0)
                {
                    Command = message.ToLower().Substring(1);
                }
                else
                {
                    argument = commandPart[1];
                    Command = commandPart[0].ToLower().Substring(1);
                }
            }
            else
            {
                Command = message.ToLower().Substring(1);
            }
            if (string.IsNullOrEmpty(Command)) return false;
            switch (Command.ToUpper())
            {
                case "PROFILE":
                    Con.RequestProfile(argument, BattleNetProfileRequestType.Standard);
                    return true;
            }
            if (Commands.ContainsKey(Command.ToUpper()))
            {
                Commands[Command.ToUpper()](Command.ToUpper(),new UserItem(new BattleNetFormatUser("null",0,BattleNetUserFlags.Blizzard_Representative,null)), argument, CommandLocation.InBot);
                return true;
            }
            return false;
        }
       
        #region Bot Command  Definitions

        // Begin DEFAULT Owner |  View-Request Commands

        private void HandleWhisper(string command, UserItem u, string message, CommandLocation from)
        {
            // The setting is toggled before the reply, so the reply already follows the new value:
            // turning it on from a channel sends the confirmation as a whisper. The profile is
            // saved afterwards.
            if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;

            Pro.BotSettings.AlwaysWhisper = !Pro.BotSettings.AlwaysWhisper;
            Respond(u, @from, "Always Whisper: {0}", Pro.BotSettings.AlwaysWhisper);
            BotCore.SaveProfile(Pro);
        }

		private void HandleReloadPlugins(string command, UserItem u, string message, CommandLocation from)
		{
			if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
			ReloadPlugins();
			Respond(u, "Plugins Reloaded.", from);
		}

        /// <summary>
        /// Runs only when both the Battle.net and realm connections are up. The request is queued,
        /// request mode is set and the realm connection restarts; the answer arrives later in
        /// ConHandleRealmCharList.
        /// </summary>
        private void HandleViewRealmCharacters(string command, UserItem u, string message, CommandLocation from)
        {
            if (!CanDoCommand(u.User.Name, CommandFlags[command], from)) return;
            if(Con.IsConnected && Con.IsRealmConnected)
            {
                _tempRealmRequests.Add(new CommandRequestVariables(command, u, message, from));
                IsRealmCharacterRequest = true;
                Con.RealmReconnect();
            }
            else
            {
                Respond(u, "(REALM) Not connected.", from);
            }
        }

        private void HandleReloadSettings(string command, UserItem userItem, string message, CommandLocation commandLocation)
        {
            if (!CanDoCommand(userItem.User.Name, CommandFlags[command], commandLocation)) return;
            BotCore.ReloadProfile(Pro);
            // The reply is sent after the reload, so it goes through the reloaded settings.
            Respond(userItem, "Reloading profile settings from config file.", commandLocation);
        }

        private void HandleTimeStamp(string command, UserItem userItem, string message, CommandLocation commandLocation)
        {
            if (!CanDoCommand(userItem.User.Name, CommandFlags[command], commandLocation)) return;

            // The raw argument is stored. A bare "timestamp" passes null from CommandParse, and
            // null is stored.
            Pro.BotSettings.TimeStampFormat = message;
            Respond(userItem, "Time Stamp Format: " + Pro.BotSettings.TimeStampFormat, commandLocation);
            BotCore.SaveProfile(Pro);
        }

        // End DEFAULT Owner |  View-Request Commands

        // Begin Plugin Functions

        /// <summary>
        /// Reload Plugins for this profile.
        /// </summary>
        public void ReloadPlugins()
        {
            // ToList snapshots the list while iterating. Each plugin is unloaded and removed, so
            // LoadPlugins starts it again.
            foreach (IPlugin plug in Plugins.ToList())
            {
                // Each plugin is unloaded before it leaves the list, and a chat line records it.
                plug.Unload();
                Plugins.Remove(plug);
                Chat.Add(new ChatItemInternalMessage(this, "Unloading plugin " + plug.Name));
            }
            LoadPlugins();
        }

        /// <summary>
        /// Load plugins for this profile.
        /// </summary>
        public void LoadPlugins()
        {
            // Load the Main DB;
        	MyDatabase = new UserDatabaseList(string.Format("Databases\\{0}.xml".FormatDirectory(), Pro.ConfigFile), Pro.ServerTag1, Pro.ServerTag2);
            // The same list is used first for plugins found on disk and later as scratch space for
            // plugins to unload.
            var enabled = PluginFunctions.GetPlugins<IPlugin>((Environment.CurrentDirectory + "\\Plugins").FormatDirectory());
            foreach (IPlugin plug in enabled)
            {
                // Skips plugins the profile does not list and plugins that are already loaded,
                // matched by Filename.
                if (!Pro.Plugins.Contains(plug.Filename) || IsPluginLoaded(plug.Filename)) continue;

                Chat.Add(new ChatItemInternalMessage(this,"Found and loaded plugin: " + plug.Name + " by " + plug.Author + ", Description: " + plug.Description));
                try
                {
                    plug.Initialize(new PluginInterface(this, plug));
                }
                catch (Exception ex)
                {
                    Chat.Add(new ChatItemError(this, string.Format("Plugin Error ({0}) >> {1}, {2}, {3}, {4}, {5}, {6}", plug.Name, ex.Message, ex.Source, ex.StackTrace, ex.TargetSite, ex.InnerException, ex.HelpLink)));
                }
                // A plugin whose Initialize threw is reported in chat and still added to Plugins.
                Plugins.Add(plug);
            }
            // A second pass unloads and removes loaded plugins that the profile no longer lists,
            // and the menu is rebuilt last so it reflects the final plugin set.
            enabled.Clear();

            // Plugins no longer listed in the profile are unloaded here and leave the Plugins
            // list.
            enabled.AddRange(Plugins.Where(p => !Pro.Plugins.Contains(p.Filename)));
            foreach (IPlugin p in enabled)
            {
                p.Unload();
                Plugins.Remove(p);
                Chat.Add(new ChatItemInternalMessage(this, "Unloading plugin " + p.Name));
            }
            enabled.Clear();
            CreateMenu();
        }

        #endregion

        public string FormatUserName(string username, FormatUserNameType format)
        {
			// Matching uses the lowercased copy, but the result is cut from the original, so its
			// casing is kept.
			var lowerName = username.ToLower();
            // If either tag is null or empty, every format returns the name unchanged.
            if (string.IsNullOrEmpty(Pro.ServerTag1)) return username;
            if (string.IsNullOrEmpty(Pro.ServerTag2)) return username;
			var tag1 = Pro.ServerTag1.ToLower();
			var tag2 = Pro.ServerTag2.ToLower();

			switch (format)
			{
				case FormatUserNameType.Hide_Realm_Always:
					// Hide_Realm_Always strips whichever tag the name ends with, matched
					// case-insensitively. For example, with tag1 "#t", "Bob#T" becomes "Bob".
					if (lowerName.EndsWith(tag1)) return username.Substring(0, username.Length - tag1.Length);
					if (lowerName.EndsWith(tag2)) return username.Substring(0, username.Length - tag2.Length);
					break;
				case FormatUserNameType.Show_Realm_Always:
					// Show_Realm_Always appends ServerTag1 only when neither tag is already present, so
					// applying it twice does not double the tag.
					if (!lowerName.EndsWith(tag1) && !lowerName.EndsWith(tag2)) return username + Pro.ServerTag1;
					break;
				case FormatUserNameType.StrippedContains:
					// StrippedContains takes tag1 out of the name wherever it appears.
					if (lowerName.Contains(tag1)) return username.Remove(lowerName.IndexOf(tag1, StringComparison.Ordinal), tag1.Length);
					break;
			}
            return username;
        }
        /// <summary>
        /// Returns the same tagged name as ProfileName.
        /// </summary>
        public override string ToString()
        {
            return FormatUserName(Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
        }

		/// <summary>
		/// A new window is created when none exists or the last one was closed and disposed. It is
		/// then shown near the mouse like the other pop-ups.
		/// </summary>
		public void ShowDebugWindow()
		{
			if (DebugWindow == null) DebugWindow = new DebugForm(this);
			if (DebugWindow.IsDisposed) DebugWindow = new DebugForm(this);
			DebugWindow.Show();
			DebugWindow.SetDesktopLocation(BotCore.CurrentMousePoint.X + BotCore.Main.Location.X, BotCore.CurrentMousePoint.Y + BotCore.Main.Location.Y);
		}
    }
}
