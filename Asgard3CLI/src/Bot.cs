/*
 * Runs one bot session on top of a BattleNetClient built from a profile. The constructor
 * subscribes to the connection's events and registers built-in chat commands, and Dispose
 * disconnects, detaches handlers and drops the bot from BotCore.Bots. Whispers and channel talk
 * reach HandleCommand, which strips a trigger, "\\" or bot-name prefix and passes the rest to
 * CommandParse; console text starting with '/' goes through IsCommand instead. Both find the
 * upper-cased name in Commands, and each handler checks CommandFlags through CanDoCommand before
 * replying with Respond, which picks channel text or a whisper. ServerMatch sets the realm tags
 * that LoadPlugins passes to the user database that commands read, so both run before commands
 * arrive.
 */
namespace Asgard3_CLI
{
    using System;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Asgard3.Core;
    using Asgard3.Core.BattleNetClient;
    using Asgard3.Core.Database;
    using Asgard3.Core.Plugin;
    using Asgard3.Core.XML;
    using System.Windows.Forms;

    public class Bot : IDisposable
    {
        /// <summary>
        /// Plugins loaded for this bot. LoadPlugins adds to it and ReloadPlugins empties it, and
        /// IsPluginLoaded checks it by file name so that no plugin is added twice.
        /// </summary>
        public List<IPlugin> Plugins = new List<IPlugin>();

        /// <summary>
        /// Read when a clan creation invitation arrives: it is handled only for the selected bot
        /// with the GUI setting on.
        /// </summary>
        public bool IsSelected { get; set; }
        public UserItem LastUser { get; set; }

        public BattleNetClient Con { get; set; }
        public ProfileDatabase Pro { get; set; }
        /// <summary>
        /// Gives the profile's account name with the first server tag appended when it lacks one,
        /// and is used to label every console line this bot writes.
        /// </summary>
        public string ProfileName {
            get {
                return this.FormatUserName(this.Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
            }
        }
        /// <summary>
        /// Keyed by upper-cased command name. Handlers look up their own flags with the key they
        /// receive, so an entry here needs a matching entry in CommandFlags or that lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<String, Asgard3.Core.Plugin.ParseCommand> Commands { get; set; }
        public Dictionary<String, Asgard3.Core.Database.DbFlags> CommandFlags { get; set; }

        public UserDatabaseList MyDatabase { get; set; }

        public long BanCount;
        public List<string> ChatInnerHtml { get; set; }
        /// <summary>
        /// Set by the realmcharacters command and cleared on "Login Complete". While set, the realm
        /// handlers reselect the saved realm and repick a character after the reconnect.
        /// </summary>
        internal bool IsRealmCharacterRequest { get; set; }

        /// <summary>
        /// Disconnects, marks the profile as not loaded, detaches this bot's handlers from the
        /// connection so that it stops reacting to events, and removes the bot from BotCore.Bots.
        /// </summary>
        public void Dispose() {
            this.Con.Disconnect();
            this.Pro.IsLoaded = false;

            this.Con.HandleBattleNetChatEvents -= new BattleNetClient.DelegateHandleBattleNetChatEvents(this.ConHandleBattleNetChatEvents);
            this.Con.HandleBattleNetLogonEvents -= new BattleNetClient.DelegateHandleBattleNetLogonEvents(this.ConHandleBattleNetLogonEvents);
            this.Con.HandleSocketEvent -= new BattleNetClient.DelegateSocketEvent(this.ConHandleSocketEvent);
            this.Con.HandleBattleNetClanEvents -= new BattleNetClient.DelegateHandleBattleNetClanEvents(this.ConHandleBattleNetClanEvents);
            this.Con.HandleBattleNetFriendEvents -= new BattleNetClient.DelegateHandleBattleNetFriendEvents(this.ConHandleBattleNetFriendEvents);
            this.Con.HandleBattleNetProfile -= new BattleNetClient.DelegateHandleBattleNetProfile(this.ConHandleBattleNetProfile);
            this.Con.HandleMessageSentToBnet -= new BattleNetClient.DelegateHandleMessageSentToBnet(this.ConHandleMessageSentToBnet);
            this.Con.HandleRealmList -= new BattleNetClient.DelegateHandleRealmList(this.ConHandleRealmList);
            this.Con.HandleRealmCharList -= new BattleNetClient.DelegateHandleRealmCharList(this.ConHandleRealmCharList);
            this.Con.HandleRealmInformation -= new BattleNetClient.DelegateHandleRealmInformation(this.ConHandleRealmInformation);
            this.Con.HandleCoreError -= new BattleNetClient.DelegateHandleCoreError(this.ConHandleCoreError);
            this.Con.HandleMessageBox -= new BattleNetClient.DelegateMessageBox(this.ConHandleMessageBox);
            this.Con.HandleNewsEvent -= new BattleNetClient.DelegateHandleNewsEventArgs(this.ConHandleNewsEvent);

            Asgard3_CLI.BotCore.Bots.Remove(this);
        }

        #region Asgard3.Core.Plugin.IHost

        /// <summary>
        /// Raised by AddChat(IPlugin, ...) after the line is written to the console, so a listener
        /// gets the plugin, color and text.
        /// </summary>
        public event PluginAddChat EventPluginMessage;
        #endregion

        #region Events

        private void ConHandleCoreError(Exception ex) {
        }

        /// <summary>
        /// The connection raises this when settings should be stored, and it writes the current
        /// profile through BotCore.
        /// </summary>
        private void ConHandleSaveEvent(BattleNetClient client) {
            BotCore.SaveProfile(this.Pro);
        }
        #endregion

        /// <summary>
        /// Creates the connection from the profile's connection settings, hooks its events and
        /// registers the built-in commands. Several names share one handler as aliases, each with
        /// its own rights entry. MyDatabase is not built here; LoadPlugins creates it.
        /// </summary>
        public Bot(ProfileDatabase set) {
            this.IsSelected = false;
            this.Commands = new Dictionary<string, ParseCommand>();
            this.CommandFlags = new Dictionary<string, DbFlags>();

            this.Con = new BattleNetClient(set.ConnectionSettings);
            this.Pro = set;

            this.Con.HandleBattleNetChatEvents += new BattleNetClient.DelegateHandleBattleNetChatEvents(this.ConHandleBattleNetChatEvents);
            this.Con.HandleBattleNetFriendEvents += new BattleNetClient.DelegateHandleBattleNetFriendEvents(this.ConHandleBattleNetFriendEvents);
            this.Con.HandleBattleNetLogonEvents += new BattleNetClient.DelegateHandleBattleNetLogonEvents(this.ConHandleBattleNetLogonEvents);
            this.Con.HandleSocketEvent += new BattleNetClient.DelegateSocketEvent(this.ConHandleSocketEvent);
            this.Con.HandleBattleNetProfile += new BattleNetClient.DelegateHandleBattleNetProfile(this.ConHandleBattleNetProfile);
            this.Con.HandleMessageSentToBnet += new BattleNetClient.DelegateHandleMessageSentToBnet(this.ConHandleMessageSentToBnet);
            this.Con.HandleRealmList += new BattleNetClient.DelegateHandleRealmList(this.ConHandleRealmList);
            this.Con.HandleRealmCharList += new BattleNetClient.DelegateHandleRealmCharList(this.ConHandleRealmCharList);
            this.Con.HandleRealmInformation += new BattleNetClient.DelegateHandleRealmInformation(this.ConHandleRealmInformation);
            this.Con.HandleCoreError += new BattleNetClient.DelegateHandleCoreError(this.ConHandleCoreError);
            this.Con.HandleBattleNetClanEvents += new BattleNetClient.DelegateHandleBattleNetClanEvents(this.ConHandleBattleNetClanEvents);
            this.Con.HandleMessageBox += new BattleNetClient.DelegateMessageBox(this.ConHandleMessageBox);
            this.Con.HandleNewsEvent += new BattleNetClient.DelegateHandleNewsEventArgs(this.ConHandleNewsEvent);
            this.Con.HandleUserFiltered += new BattleNetClient.DelegateBattleNetFilteredUser(this.ConHandleUserFiltered);
            this.Con.HandleSaveEvent += new BattleNetClient.DelegateHandleSaveEvent(this.ConHandleSaveEvent);

            this.AddCommand("whisper", DbFlags.Whisper, this.HandleWhisper);
            this.AddCommand("aw", DbFlags.Whisper, this.HandleWhisper);
            this.AddCommand("reloadplugins", DbFlags.ReloadConfigs, this.HandleReloadPlugins);
            this.AddCommand("rp", DbFlags.ReloadConfigs, this.HandleReloadPlugins);
            this.AddCommand("realmcharacters", DbFlags.ReloadConfigs, this.HandleViewRealmCharacters);
            this.AddCommand("reload", DbFlags.ReloadConfigs, this.HandleReloadSettings);
            this.AddCommand("timestamp", DbFlags.ReloadConfigs, this.HandleTimeStamp);
            this.AddCommand("packetjoin", DbFlags.ReloadConfigs, this.HandlePacketJoin);
            this.AddCommand("createclan", DbFlags.ReloadConfigs, this.HandleClanInviteMultiple);
            this.AddCommand("verison", DbFlags.Guest | DbFlags.Friend, this.HandleAbout);
            this.AddCommand("version", DbFlags.Guest | DbFlags.Friend, this.HandleAbout);
            this.AddCommand("about", DbFlags.Guest | DbFlags.Friend, this.HandleAbout);
            this.AddCommand("build", DbFlags.Guest | DbFlags.Friend, this.HandleAbout);
            this.AddCommand("ver", DbFlags.Guest | DbFlags.Friend, this.HandleAbout);
            this.AddCommand("plugins", DbFlags.Guest | DbFlags.Friend, this.HandlePlugins);
        }

        #region Handle Commands

        /// <summary>
        /// Sends a count line, then one line per loaded plugin with its name, author and URL, all
        /// to the same location as the request.
        /// </summary>
        private void HandlePlugins(string command, UserItem u, string message, CommandLocation from) {
            if (this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) {
                Respond(u, string.Format("Loaded Plugins: {0}", this.Plugins.Count), from);
                foreach (IPlugin item in this.Plugins) {
                    Respond(u, "Plugin: " + item.Name + ", by " + item.Author + ", url: " + item.URL + " ", from);
                }
            }
        }

        /// <summary>
        /// Replies with the core's version string to anyone allowed the Guest or Friend level.
        /// </summary>
        private void HandleAbout(string command, UserItem u, string message, CommandLocation from) {
            if (this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) {
                Respond(u, Asgard3.Core.Functions.BotVersion + " by Jaro Venn", from);
            }
        }

        #endregion

        private void ConHandleUserFiltered(object sender, UserItem user) {
        }

        #region Handle Commands

        /// <summary>
        /// Expects "user1 user2;TAG;Clan Name". The split keeps at most three parts, so "a
        /// b;XY;My;Clan" gives users a and b, tag XY and name "My;Clan". Text with fewer than two
        /// ';' is ignored. CommandParse leaves createclan lines unsplit so these fields survive.
        /// </summary>
        private void HandleClanInviteMultiple(string command, UserItem u, string message, CommandLocation from) {
            if (!this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) return;
            if (string.IsNullOrEmpty(message)) return;
            BattleNetClanInviteMultiple cim = new BattleNetClanInviteMultiple();
            string[] s = message.Split(";".ToCharArray(), 3);
            if (s.Length < 3) return;
            cim.Users = s[0].Split(" ".ToCharArray());
            cim.ClanTag = s[1];
            cim.ClanName = s[2];
            this.Con.CreateClan(cim);
        }

        private void HandlePacketJoin(string command, UserItem u, string message, CommandLocation from) {
            if (!this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) return;
            if (string.IsNullOrEmpty(message)) return;
            // Default value placed before the channel name when no number prefix is given.
            int packetid = 2;
            // "5,Lobby" sends 5 and "Lobby". For "abc,Lobby" TryParse fails and sets packetid to
            // 0, so it is put back to 2 and the whole text, comma included, is used as the channel
            // name.
            if (message.Contains(","))
            {
                string[] bits = message.Split(new char[] { ',' }, 2);
                if (int.TryParse(bits[0], out packetid))
                {
                    message = bits[1];
                }
                else
                {
                    packetid = 2;
                }
            }
            // The join packet is a 32-bit value followed by the channel name as a null-terminated
            // string, queued on the connection like any other outgoing packet.
            MBNCSUtil.DataBuffer db = new MBNCSUtil.DataBuffer();
            db.InsertInt32(packetid);
            db.InsertCString(message);
            this.Con.EnqueueBnetPacket(BattleNetPacketID.SID_JOINCHANNEL, db);
        }

        #endregion

        private void ConHandleNewsEvent(object sender, NewsEventArgs e) {
        }

        private void ConHandleMessageBox(int style, string text, string caption) {

        }

        #region Event Handling

        /// <summary>
        /// Names are upper-cased, so "Foo" and "foo" are the same command. Dictionary.Add throws
        /// ArgumentException for a name that is already registered, so a plugin has to remove a
        /// command before adding it again.
        /// </summary>
        public void AddCommand(string commandName, DbFlags flags, ParseCommand commandCallBack) {
            this.Commands.Add(commandName.ToUpper(), commandCallBack);
            this.CommandFlags.Add(commandName.ToUpper(), flags);
        }

        /// <summary>
        /// Removes both the handler and its rights entry. A name that is not registered is ignored,
        /// since Dictionary.Remove returns false without throwing.
        /// </summary>
        public void RemoveCommand(string commandName) {
            this.Commands.Remove(commandName.ToUpper());
            this.CommandFlags.Remove(commandName.ToUpper());
        }

        /// <summary>
        /// Drives the character repick that HandleViewRealmCharacters starts. "Login Complete" is
        /// checked first, so a message holding both phrases clears the flag and no repick follows.
        /// </summary>
        private void ConHandleRealmInformation(string message) {
            if (message.Contains("Login Complete")) {
                this.IsRealmCharacterRequest = false;
            }

            if (message.Contains("Login Accepted")) {
                if (this.IsRealmCharacterRequest) {
                    this.Con.RealmRepickCharacter();
                }
            }


        }

        private void ConHandleRealmCharList(List<CharacterItem> characterList) {

        }

        /// <summary>
        /// Realm list arrives after the realm reconnect. During a character request the profile's
        /// saved realm is chosen again; with no saved realm nothing is selected.
        /// </summary>
        private void ConHandleRealmList(List<RealmServerItem> realmList) {
            if (this.IsRealmCharacterRequest) {
                if (!string.IsNullOrEmpty(this.Pro.ConnectionSettings.SavedRealm)) {
                    this.Con.SelectRealm(this.Pro.ConnectionSettings.SavedRealm);
                }
            }
        }

        private void ConHandleMessageSentToBnet(string message) {
        }

        #region Friend Profile

        /// <summary>
        /// Only standard profile replies, the kind IsCommand requests for "/profile", go on to
        /// ShowProfile; other request types are ignored here.
        /// </summary>
        private void ConHandleBattleNetProfile(BattleNetProfile userprofile) {
            BattleNetProfileRequestType rt = userprofile.ProfileType;

            if (rt == BattleNetProfileRequestType.Standard)
            {
                this.ShowProfile();
                return;
            }
        }

        #endregion

        /// <summary>
        /// Writes one console line per socket event through a resource format string, with the
        /// profile name, service, event name and message.
        /// </summary>
        private void ConHandleSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message) {
            System.Console.WriteLine(Resources.HandleSocketEvent, this.ProfileName, sck.ToString(), sckEvent.ToNormalizedString(), message);
        }

        /// <summary>
        /// Writes logon progress to the console, with the event name and its detail text joined
        /// into one argument.
        /// </summary>
        private void ConHandleBattleNetLogonEvents(string user, BattleNetLoginEventID evt, string info) {
            System.Console.WriteLine(Resources.HandleBattleNetLogonEvents, user, evt.ToNormalizedString() + " " + info);
        }

        #region Chat Handling

        /// <summary>
        /// Writes plugin output to the console first and then forwards it to any EventPluginMessage
        /// listener.
        /// </summary>
        public void AddChat(IPlugin plug, Color color, String text) {
            System.Console.WriteLine(Resources.AddChatPlugin, this.ProfileName, plug.Name, text);
            if (EventPluginMessage != null) {
                EventPluginMessage(plug, color, text);
            }
        }

        /// <summary>
        /// The connection passes the user as the first element of the event arguments and the text
        /// as the second. Whispers and channel talk both go to HandleCommand with their location;
        /// every other chat event is ignored here.
        /// </summary>
        private void ConHandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o) {
            switch (evt) {
                case BattleNetChatEventID.Whisper:
                    this.HandleCommand((UserItem)o[0], (string)o[1], CommandLocation.Whisper);
                    break;

                case BattleNetChatEventID.Talk:
                    this.HandleCommand((UserItem)o[0], (string)o[1], CommandLocation.Channel);
                    break;
            }
        }

        /// <summary>
        /// Writes only the message under the profile name; the name argument is not printed.
        /// </summary>
        public void AddChat(string name, string message) {
            System.Console.WriteLine(Resources.AddChat, this.ProfileName, message);
        }

        public void SetAllIdleUsers() {
        }

        public void HandleTalk(UserItem item, string message, bool filtered) {
        }

        public void HandleEmote(UserItem item, string message, bool filtered) {
        }

        /// <summary>
        /// Formats the text with string.Format first, so "Always Whisper: {0}" with true becomes
        /// "Always Whisper: True", and then routes it like a plain reply.
        /// </summary>
        public void Respond(UserItem u, CommandLocation from, string format, params object[] objs)
        {
            this.Respond(u, string.Format(format, objs), from);
        }

        public void Respond(IPlugin plug, UserItem u, CommandLocation from, string format, params object[] objs)
        {
            this.Respond(plug, u, string.Format(format, objs), from);
        }

        /// <summary>
        /// Same routing as the overload without a plugin, except that a reply still marked InBot is
        /// written locally under the plugin's name in gold.
        /// </summary>
        public void Respond(IPlugin plug, UserItem u, string message, CommandLocation from) {
            if (from == CommandLocation.InBot) { // allow commands from the console to use the full output
                from = CommandLocation.DoNotWhisper;
            }

            // For GUI commands the plugin overload only writes the text locally. The overload
            // without a plugin drops the reply entirely. GUI and console share InBot, which is
            // turned into DoNotWhisper above, so this is not reached.
            if (from == CommandLocation.InBot) {
                this.AddChat(plug, Color.Gold, message);
                return;
            }

            // With AlwaysWhisper on, every location except DoNotWhisper is answered by whisper,
            // including replies to public chat.
            if (this.Pro.BotSettings.AlwaysWhisper && from != CommandLocation.DoNotWhisper)
                this.Con.EnqueueMessage("/w " + this.MyDatabase.FormatUserName(u.User.Name) + " " + message);
            else {
                if (from == CommandLocation.Channel)
                    this.Con.EnqueueMessage(message);
                else if (from == CommandLocation.Whisper)
                    this.Con.EnqueueMessage("/w " + this.MyDatabase.FormatUserName(u.User.Name) + " " + message);
                else if (from == CommandLocation.DoNotWhisper)
                    this.Con.EnqueueMessage(message);
            }
        }

        /// <summary>
        /// Routing: Channel and DoNotWhisper post to the channel and Whisper sends "/w name text".
        /// With AlwaysWhisper on, every location except DoNotWhisper whispers. With AlwaysWhisper
        /// off, any other location sends nothing. Whisper targets are formatted through MyDatabase,
        /// so LoadPlugins must already have run.
        /// </summary>
        public void Respond(UserItem u, string message, CommandLocation from) {
            if (from == CommandLocation.InBot) { // allow commands from the console to use the full output
                from = CommandLocation.DoNotWhisper;
            }

            if (from == CommandLocation.InBot) {
                return;
            }

            if (this.Pro.BotSettings.AlwaysWhisper && from != CommandLocation.DoNotWhisper)
                this.Con.EnqueueMessage("/w " + this.MyDatabase.FormatUserName(u.User.Name) + " " + message);
            else {
                if (from == CommandLocation.Channel)
                    this.Con.EnqueueMessage(message);
                else if (from == CommandLocation.Whisper)
                    this.Con.EnqueueMessage("/w " + this.MyDatabase.FormatUserName(u.User.Name) + " " + message);
                else if (from == CommandLocation.DoNotWhisper)
                    this.Con.EnqueueMessage(message);
            }
        }

        public void HandleLeave(UserItem item) {
        }
        public void HandleJoin(UserItem item) {
        }
        public void HandleShown(UserItem item) {
        }
        public void HandleFlags(UserItem item) {
        }

        private void ConHandleBattleNetFriendEvents(BattleNetPacketID evt, params object[] o) {
        }

        #region Color Stuff

        /// <summary>
        /// The first matching test decides. A representative shows blue even when also an operator,
        /// and an operator who is also an administrator shows white. The bot's own account is
        /// matched on the unformatted name.
        /// </summary>
        public Color ClientTextColor(UserItem u) {
            if ((u.User.Flags & BattleNetUserFlags.Blizzard_Representative) == BattleNetUserFlags.Blizzard_Representative)
                return System.Drawing.Color.Blue;

            if ((u.User.Flags & BattleNetUserFlags.Channel_Operator) == BattleNetUserFlags.Channel_Operator)
                return System.Drawing.Color.White;

            if ((u.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
                return System.Drawing.Color.Green;

            if (this.Con.UniqueUserName == u.User.UnformattedName)
                return System.Drawing.Color.White;

            if (u.IsFiltered)
                return System.Drawing.Color.Red;

            return System.Drawing.Color.DarkGray;
        }

        /// <summary>
        /// Thresholds are checked from the top down: 650 gives red, 450 orange, 180 green, 120
        /// yellow-green, 50 lime green, 0 white and -1 dark red.
        /// </summary>
        public Color GetPingColor(int ping) {
            if (ping >= 600)
                return System.Drawing.Color.Red;
            else if (ping >= 500)
                return System.Drawing.Color.DarkOrange;
            else if (ping >= 400)
                return System.Drawing.Color.Orange;
            else if (ping >= 200)
                return System.Drawing.Color.Yellow;
            else if (ping >= 150)
                return System.Drawing.Color.Green;
            else if (ping >= 100)
                return System.Drawing.Color.YellowGreen;
            else if (ping >= 1)
                return System.Drawing.Color.LimeGreen;
            else if (ping == 0)
                return System.Drawing.Color.White;
            else if (ping < 0)
                return System.Drawing.Color.DarkRed;
            else
                return System.Drawing.Color.HotPink;
        }

        /// <summary>
        /// First matching test wins. The bot itself is matched on the formatted name and shows sky
        /// blue; ignored users show gray, filtered users red, everyone else white.
        /// </summary>
        public Color ClientColor(UserItem user) {
            if (user.User.IsRepresentative)
                return System.Drawing.Color.Blue;
            if (user.User.IsOperator)
                return System.Drawing.Color.Gold;
            if ((user.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
                return System.Drawing.Color.Green;
            if (user.User.Name == this.Con.UniqueUserName)
                return System.Drawing.Color.SkyBlue;
            if (user.User.IsIgnored)
                return System.Drawing.Color.Gray;
            if (user.IsFiltered)
                return System.Drawing.Color.Red;

            return System.Drawing.Color.White;
        }

        /// <summary>
        /// Same order as ClientColor, except that the gray test uses the squelched flag instead of
        /// IsIgnored and the default is sandy brown.
        /// </summary>
        public Color ClientColorChat(UserItem user) {
            if (user.User.IsRepresentative)
                return System.Drawing.Color.Blue;
            if (user.User.IsOperator)
                return System.Drawing.Color.Gold;
            if ((user.User.Flags & BattleNetUserFlags.Battle_net_Administrator) == BattleNetUserFlags.Battle_net_Administrator)
                return System.Drawing.Color.Green;
            if (user.User.Name == this.Con.UniqueUserName)
                return System.Drawing.Color.SkyBlue;
            if ((user.User.Flags & BattleNetUserFlags.Squelched) == BattleNetUserFlags.Squelched)
                return System.Drawing.Color.Gray;
            if (user.IsFiltered)
                return System.Drawing.Color.Red;

            return System.Drawing.Color.SandyBrown;
        }

        #endregion

        /// <summary>
        /// An invitation response goes to HandleClanInvite. A clan creation invitation is handled
        /// only on the selected bot when the profile's GUI setting is on; in every other case it is
        /// dropped.
        /// </summary>
        private void ConHandleBattleNetClanEvents(BattleNetPacketID eventId, params object[] o) {
            switch (eventId) {
                case BattleNetPacketID.SID_CLANINVITATIONRESPONSE:
                    this.HandleClanInvite();
                    break;

                case BattleNetPacketID.SID_CLANCREATIONINVITATION:
                    if ((this.IsSelected) && (this.Pro.BotSettings.GUI)) {
                        this.HandleClanCreationInvite();
                    }
                    break;
            }
        }

        #endregion

        #endregion

        #region Command Parser

        #region Parsing Trigger

        void HandleCommand(UserItem user, string message, CommandLocation receivedFrom) {
            // A null trigger turns off every command path below, including the "\\" and bot-name
            // prefixes. An empty trigger turns off only the trigger prefix; the "\\" and bot-name
            // prefixes still work.
            if (this.Pro.BotSettings.Trigger == null) {
                return;
            }

            // Any allowed user asking "?trigger" gets the trigger, or a notice that there is none.
            // Execution does not return here, so the same text still goes through the prefix
            // checks below.
            if ((message.ToLower().StartsWith("?trigger")) &&
                (receivedFrom != CommandLocation.InBot) &&
                (this.MyDatabase.CanUser(user.User.Name, DbFlags.Guest | DbFlags.Friend)))
                if (string.IsNullOrEmpty(this.Pro.BotSettings.Trigger))
                    this.Respond(user, "I do not have a trigger and will not accept commands.", receivedFrom);
                else
                    this.Respond(user, user.User.Name + " (" + this.MyDatabase.FindUser(user.User.Name).Flags.ToNormalizedString() + ") My trigger is " + this.Pro.BotSettings.Trigger, receivedFrom);

            // With trigger "." the text ".about" runs "about". TrimStart with an empty array
            // removes leading white space, so ". about" also works.
            if (this.Pro.BotSettings.Trigger.Length > 0 && message.StartsWith(this.Pro.BotSettings.Trigger)) {
                this.CommandParse(user, receivedFrom, message.Substring(this.Pro.BotSettings.Trigger.Length).TrimStart(new char[] { }));
                return;
            }

            // The literal is two backslashes, so "\\about" typed in chat runs "about" whatever the
            // trigger is.
            if (message.StartsWith("\\\\")) {
                this.CommandParse(user, receivedFrom, message.Substring(2));
                return;
            }

            // The bot answers to its own name with the first server tag appended when the tags are
            // known, compared in lower case. "mybot#tag about" becomes " about", which is trimmed
            // to "about".
            string thisUserName = this.FormatUserName(this.Con.UniqueUserName, FormatUserNameType.Show_Realm_Always).ToLower();

            if (message.ToLower().StartsWith(thisUserName))
                this.CommandParse(user, receivedFrom, message.Substring(thisUserName.Length).TrimStart(new char[] { }));
        }

        #endregion

        #region Core Parser

        public void CommandParse(UserItem user, CommandLocation commandLocation, string message)  {
            // A line with ';' is split into chains, and each chain is parsed on its own with the
            // same user and location. Every chain passes its own rights check, so "about;reload"
            // can run the first and refuse the second. A createclan line is not split, as ';'
            // separates its fields.
            if (message.Contains(";") && !message.StartsWith("createclan ", StringComparison.OrdinalIgnoreCase)) {
                string[] chains = message.Split(";".ToCharArray());

                foreach (string chain in chains) {
                    this.CommandParse(user, commandLocation, chain.TrimStart(new char[] { }));
                }

                return;
            }

            // Only the first space separates name from argument: "timestamp HH mm" runs TIMESTAMP
            // with "HH mm". A name alone passes a null argument, and "about " passes an empty one.
            // Unknown names are dropped without a reply.
            if (message.Contains(" ")) {
                string[] bits = message.Split(" ".ToCharArray(), 2);
                if (bits.Length >= 1) {
                    if (this.Commands.ContainsKey(bits[0].ToUpper())) {
                        // The upper-cased name is passed on so that each handler can find its own
                        // entry in CommandFlags.
                        this.Commands[bits[0].ToUpper()](bits[0].ToUpper(), user, bits[1], commandLocation);
                        return;
                    }
                }
            } else {
                if (this.Commands.ContainsKey(message.ToUpper())) {
                    this.Commands[message.ToUpper()](message.ToUpper(), user, null, commandLocation);
                    return;
                }
            }
        }

        #endregion

        #region Miscellaneous Functions

        internal void HandleShow(object sender, EventArgs e) {
        }

        /// <summary>
        /// Lowers the text, removes a fixed set of realm suffixes and every '*', and turns '%' into
        /// a space. String.Replace with null as the new value deletes each match.
        /// </summary>
        public string FormatForTagCheck(string data) {
            return data.ToLower().Replace("#uswest", null).Replace("#useast", null).Replace("#asia", null).Replace("#europe", null).Replace("#lordaeron", null).Replace("#azeroth", null).Replace("#northrend", null).Replace("#kalimdor", null).Replace("#custom", null).Replace("#custom3", null).Replace("*", null).Replace("%", " ");
        }

        /// <summary>
        /// Only tags that start or end with '*' can match; a tag with no star at the edges returns
        /// false. Every '*' is removed before comparing: "*bot*" matches any name containing "bot",
        /// "*bot" names ending in it and "bot*" names starting with it.
        /// </summary>
        public bool WildCardCheck(string tag, string data) {
            string ctag = tag.ToLower();
            data = FormatForTagCheck(data);

            bool startsWithStar = ctag.StartsWith("*");
            bool endsWithStar = ctag.EndsWith("*");

            if (startsWithStar && endsWithStar) {
                ctag = ctag.Replace("*", null);

                if (data.Contains(ctag))
                    return true;
            } else if (startsWithStar) {
                ctag = ctag.Replace("*", null);

                if (data.EndsWith(ctag))
                    return true;
            } else if (endsWithStar) {
                ctag = ctag.Replace("*", null);

                if (data.StartsWith(ctag))
                    return true;
            } else {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Console commands always pass. A user in the database passes when HasFlag accepts the
        /// requested flags.
        /// </summary>
        public bool CanDoCommand(string username, DbFlags flags, CommandLocation commandLocation) {
            if (commandLocation == CommandLocation.InBot) return true; // we're using the console (internal)

            DbUser match = this.MyDatabase.FindUser(username);

            // For an unknown name, the flags are split into their names: Guest | Friend prints as
            // "Guest, Friend" and becomes "Guest" and "Friend". Every database entry holding any
            // of them is gathered, and the user passes if any such entry with '*' in its name
            // matches as a wildcard.
            if (match == null) {
                var flagUsers = from flag in flags.ToString().Replace(" ", null).Split(',')
                                          from user in this.MyDatabase.FindUsersByFlag(this.MyDatabase.StringToFlags(flag))
                                          select new { flag, user };

                var wildcardUsers = from c in flagUsers
                                           where c.user.Username.Contains("*")
                                           select c.user;

                return (from user in wildcardUsers
                        where this.WildCardCheck(user.Username, username)
                        select user).Any();
            }
            return match.HasFlag(flags);
        }

        #endregion

        #endregion

        /// <summary>
        /// Looks the configured server up by address, ignoring case, and falls back to a manual
        /// entry built from the address itself.
        /// </summary>
        public void ServerMatch() {
            Asgard3.Core.Database.Server current = Asgard3.Core.Database.ServerDatabase.Servers.Find(s => s.ServerIP.ToLower() == this.Pro.ConnectionSettings.bnet_server?.ToLower());

            if (current == null) {
                current = new Asgard3.Core.Database.Server(
                    this.Pro.ConnectionSettings.bnet_server?.ToLower(),
                    this.Pro.ConnectionSettings.bnet_server?.ToLower(),
                    " ",
                    " ",
                    "Manual");
            }

            if (current != null) {
                // Warcraft III clients use the WAR3 tag as the first tag and every other client
                // uses the legacy tag. The first tag is the one FormatUserName appends, so this
                // decides how the bot's own name is written.
                if (this.Pro.ConnectionSettings.client == BattleNetGame.W3XP ||
                    this.Pro.ConnectionSettings.client == BattleNetGame.WAR3) {
                    this.Pro.ServerTag1 = current.WAR3Tag;
                    this.Pro.ServerTag2 = current.LegacyTag;
                } else {
                    this.Pro.ServerTag2 = current.WAR3Tag;
                    this.Pro.ServerTag1 = current.LegacyTag;
                }
            }
        }

        public bool IsPluginLoaded(string filename) {
            if (this.Plugins.Count == 0)
                return false;

            return (from i in this.Plugins
                    where i.Filename == filename
                    select i).Any();
        }

        private void ShowProfile() {
        }

        private void HandleClanInvite() {
        }

        private void HandleClanCreationInvite() {
        }

        #region Commands

        /// <summary>
        /// Only text starting with '/' is considered. "/profile name" requests that user's profile.
        /// Any registered command runs with a placeholder user under CommandLocation.InBot, which
        /// skips the rights check.
        /// </summary>
        public bool IsCommand(string message) {
            // Stays null when no space follows the name, so "/about" passes a null argument to the
            // handler.
            string argument = null;

            if (!message.StartsWith("/")) {
                return false;
            }

            string commandName;
            char[] whitespace = " ".ToCharArray();

            if (message.Contains(' '.ToString(CultureInfo.InvariantCulture))) {
                string[] bits = message.Split(whitespace, 2);

                if (bits.Length == 0) {
                    commandName = message.ToLower().Substring(1);
                } else {
                    argument = bits[1];
                    commandName = bits[0].ToLower().Substring(1);
                }
            } else {
                commandName = message.ToLower().Substring(1);
            }

            // A bare "/" gives an empty name and is not treated as a command.
            if (string.IsNullOrEmpty(commandName)) {
                return false;
            }

            if (commandName.ToUpper() == "PROFILE") {
                // "/profile bob" requests bob's standard profile; with no argument the request is
                // sent with a null name.
                this.Con.RequestProfile(argument, BattleNetProfileRequestType.Standard);

                return true;
            }

            // As the handler sees InBot, Respond turns its reply into DoNotWhisper text: "/about"
            // typed locally posts the version to the channel.
            if (this.Commands.ContainsKey(commandName.ToUpper())) {
                this.Commands[commandName.ToUpper()](commandName.ToUpper(), new UserItem(new BattleNetFormatUser("null", 0, BattleNetUserFlags.Blizzard_Representative, null)), argument, CommandLocation.InBot);

                return true;
            }

            return false;
        }

        #region Commands

        /// <summary>
        /// Toggles AlwaysWhisper and saves the profile. The reply is routed after the toggle, so
        /// turning it on from a channel command already answers by whisper.
        /// </summary>
        private void HandleWhisper(string command, UserItem u, string message, CommandLocation from) {
            if (this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) {
                this.Pro.BotSettings.AlwaysWhisper = !this.Pro.BotSettings.AlwaysWhisper;
                this.Respond(u, from, "Always Whisper: {0}", this.Pro.BotSettings.AlwaysWhisper);
                Asgard3_CLI.BotCore.SaveProfile(this.Pro);
            }
        }

        /// <summary>
        /// Unloads all plugins and loads them again, which also rebuilds MyDatabase from its file.
        /// </summary>
        private void HandleReloadPlugins(string command, UserItem u, string message, CommandLocation from) {
            if (!this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) {
                return;
            }

            this.ReloadPlugins();
            this.Respond(u, "Plugins Reloaded.", from);
        }

        /// <summary>
        /// Starts the realm character flow only when both the main and realm connections are up;
        /// the rest happens in ConHandleRealmList and ConHandleRealmInformation once the realm
        /// answers.
        /// </summary>
        private void HandleViewRealmCharacters(string command, UserItem u, string message, CommandLocation from) {
            if (!this.CanDoCommand(u.User.Name, this.CommandFlags[command], from)) {
                return;
            }

            if (this.Con.IsConnected && this.Con.IsRealmConnected) {
                this.IsRealmCharacterRequest = true;
                this.Con.RealmReconnect();
            } else {
                this.Respond(u, "(REALM) Not connected.", from);
            }
        }

        private void HandleReloadSettings(string command, UserItem userItem, string message, Asgard3.Core.Plugin.CommandLocation commandLocation) {
            if (this.CanDoCommand(userItem.User.Name, this.CommandFlags[command], commandLocation)) {
                BotCore.ReloadProfile(this.Pro);
                Respond(userItem, "Reloading profile settings from config file.", commandLocation);
            }
        }

        /// <summary>
        /// Stores the argument as the new format and saves the profile. Sent with no argument the
        /// format is set to null, as CommandParse passes null then.
        /// </summary>
        private void HandleTimeStamp(string command, UserItem userItem, string message, Asgard3.Core.Plugin.CommandLocation commandLocation) {
            if (CanDoCommand(userItem.User.Name, CommandFlags[command], commandLocation))
            {
                Pro.BotSettings.TimeStampFormat = message;
                Respond(userItem, "Time Stamp Format: " + Pro.BotSettings.TimeStampFormat, commandLocation);
                BotCore.SaveProfile(Pro);
            }
        }

        #endregion

        #endregion

        #region Plugin Management

        public void ReloadPlugins() {
            // Runs over a copy, because removing items from a List while a foreach walks it throws
            // InvalidOperationException.
            foreach (IPlugin item in this.Plugins.ToList()) {
                item.Unload();
                this.Plugins.Remove(item);
            }

            this.LoadPlugins();
        }

        public void LoadPlugins() {
            // The user database is rebuilt on every load from the profile's file in the Databases
            // folder, with the server tags that ServerMatch set.
            this.MyDatabase = new UserDatabaseList(String.Format(ConnectionFunctions.FormatDirectory("Databases\\{0}.xml"), this.Pro.ConfigFile), this.Pro.ServerTag1, this.Pro.ServerTag2);

            List<IPlugin> plugins = PluginFunctions.GetPlugins<IPlugin>(ConnectionFunctions.FormatDirectory(Environment.CurrentDirectory + "\\Plugins"));

            foreach (IPlugin plugin in plugins) {
                // Only plugins named in the profile and not yet loaded are initialized. A plugin
                // whose Initialize throws has its stack trace logged and is still added to
                // Plugins.
                if (this.Pro.Plugins.Contains(plugin.Filename)) {
                    if (!this.IsPluginLoaded(plugin.Filename)) {
                        System.Console.WriteLine(Resources.LoadingPlugin, this.ProfileName, plugin.Name);
                        try {
                            plugin.Initialize(new PluginInterface(this, plugin));
                        } catch (Exception e) {
                            System.Console.WriteLine(Resources.ErrorLoadingPlugin, plugin.Name, e.StackTrace);
                        }

                        this.Plugins.Add(plugin);
                    }
                }
            }

            // The local list is reused to collect loaded plugins the profile no longer names, and
            // these are unloaded and removed. Plugins is not enumerated during that removal, so
            // changing it is allowed.
            plugins.Clear();
            plugins.AddRange(this.Plugins.Where(p => !this.Pro.Plugins.Contains(p.Filename)));
            foreach (IPlugin plugin in plugins) {
                plugin.Unload();
                this.Plugins.Remove(plugin);
            }

            plugins.Clear();
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Needs both server tags; if either is empty the name is returned unchanged. Suffixes are
        /// compared in lower case, so "Bob#X" counts as ending in "#x".
        /// </summary>
        public string FormatUserName(string username, FormatUserNameType format)
        {
            string lower = username.ToLower();

            // Can't format if there are no tags.
            if (String.IsNullOrEmpty(this.Pro.ServerTag1))
            {
                return username;
            }

            if (String.IsNullOrEmpty(this.Pro.ServerTag2))
            {
                return username;
            }

            string lowerTag1 = this.Pro.ServerTag1.ToLower();
            string lowerTag2 = this.Pro.ServerTag2.ToLower();

            switch (format)
            {
                case FormatUserNameType.Hide_Realm_Always:
                    if (lower.EndsWith(lowerTag1))
                    {
                        // The cut uses the tag's length on the original name, so "Bob#X" with tag
                        // "#x" gives "Bob". The first tag is tested before the second.
                        return username.Substring(0, username.Length - lowerTag1.Length);
                    }

                    if (lower.EndsWith(lowerTag2))
                    {
                        return username.Substring(0, username.Length - lowerTag2.Length);
                    }

                    break;

                case FormatUserNameType.Show_Realm_Always:
                    if (!lower.EndsWith(lowerTag1) && !lower.EndsWith(lowerTag2))
                    {
                        // Only a name without either tag gets the first tag, in its stored casing:
                        // "Bob" with tag "#x" becomes "Bob#x", while "Bob#y" keeps its second tag.
                        return username + this.Pro.ServerTag1;
                    }
                    break;

                case FormatUserNameType.StrippedContains:
                    // tag1 is taken out of the name wherever it appears.
                    if (lower.Contains(lowerTag1))
                    {
                        // IndexOf finds the first match in the lowered copy, and only that one is
                        // removed: "a#x#x" with tag "#x" gives "a#x".
                        return username.Remove(lower.IndexOf(lowerTag1, StringComparison.Ordinal), lowerTag1.Length);
                    }
                    break;
            }

            return username;
        }

        /// <summary>
        /// Uses the same name as ProfileName.
        /// </summary>
        public override string ToString()
        {
            return this.FormatUserName(this.Pro.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
        }

        #endregion
    }
}
