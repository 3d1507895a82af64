/*
 * Connects one bot profile to Battle.net through a BattleNetClient and turns its chat, logon,
 * socket and realm events into entries in two observable collections: a chat log and the current
 * channel's user list. Each event handler wraps its work in an Action and posts it with
 * Dispatcher.BeginInvoke, so the collections change on the dispatcher thread in the order the
 * events were posted. Reload sets the two server tags and the formatted bot name, and
 * FormatUserName depends on both, so the constructor runs Reload before it may connect.
 * ChannelItem derives its ping bars and client label from the user flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Threading;

using System.Windows;
using System.Windows.Controls;

using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;
using Asgard3.Core.Database;
using Asgard3.Core.XML;


namespace Asgard3WPF
{
    /// <summary>
    /// Holds the per-profile state. Chat and Channel are the lists the window shows, and the
    /// client's events are the only writers to Channel.
    /// </summary>
    class BotProfile
    {
        public BotProfileItems Items { get; set; }

        public BattleNetClient client {get;set;}
        public ProfileDatabase Profile { get; set; }




        /// <summary>
        /// A fresh ChatDatabase is built only to take its collection, so every BotProfile gets its
        /// own chat log and channel list.
        /// </summary>
        public ObservableCollection<ChatItem> Chat = new ChatDatabase().Items;
        public ObservableCollection<ChannelItem> Channel = new ChannelDatabase().Items;

        /// <summary>
        /// Stays null until Reload runs, and Reload replaces it each time it is called.
        /// </summary>
        public UserDatabaseList UserDB;

        public string CurrentState;
        public string LastUser = "#"; //used to prevent US stacking in the user list

        /// <summary>
        /// Set when a ChannelJoined event arrives and read by Channel_CollectionChanged to build
        /// the ChannelInfo text.
        /// </summary>
        public string CurrentChannel;

        /// <summary>
        /// The handlers are attached before Reload, so the "Bot Loaded" line already passes through
        /// the chat trimming. Reload runs before Connect, so the server tags exist before any event
        /// can call FormatUserName.
        /// </summary>
        public BotProfile(Window1 main, ProfileDatabase p)
        {
            Items = new BotProfileItems();
            Profile = p;

            // Matches the text Channel_CollectionChanged sets when the list is empty, so the label
            // is the same before and after a session.
            Items.ChannelInfo = "Offline";

            client = new BattleNetClient(p.ConnectionSettings);

            client.HandleBattleNetChatEvents += new BattleNetClient.DelegateHandleBattleNetChatEvents(client_HandleBattleNetChatEvents);
            client.HandleBattleNetLogonEvents += new BattleNetClient.DelegateHandleBattleNetLogonEvents(client_HandleBattleNetLogonEvents);
            client.HandleSocketEvent += new BattleNetClient.DelegateSocketEvent(client_HandleSocketEvent);
            client.HandleRealmInformation += new BattleNetClient.DelegateHandleRealmInformation(client_HandleRealmInformation);


            Chat.CollectionChanged += Chat_CollectionChanged;
            Channel.CollectionChanged += Channel_CollectionChanged;

            // FormatUserName calls ToLower on ServerTag1 and ServerTag2, so those tags have to be
            // set here before any chat event formats a name.
            Reload();

            if (Profile.BotSettings.AutoConnect)
                Connect();
            
        }

        void client_HandleRealmInformation(string message)
        {
            Action a = () =>
            {
                Chat.Add(new ChatItem { message = "[REALM] " + message });
            };

            // BeginInvoke queues the action and returns without waiting, so the handler never
            // blocks the client that raised the event.
            Application.Current.Dispatcher.BeginInvoke(a);

        }

        /// <summary>
        /// Besides logging the event, this decides whether a BNET disconnect keeps the client's
        /// warden handler.
        /// </summary>
        void client_HandleSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message)
        {
            // On a Battle.net disconnect the warden handler is dropped unless the game is WarCraft
            // III, Frozen Throne, StarCraft or Brood War and the warden type is Internal. Only
            // that combination keeps its handler across reconnects.
            if (sckEvent == SocketEvent.Disconnected && sck == ServiceType.BNET)
                if(!( (Profile.ConnectionSettings.client == BattleNetGame.WAR3 ||
                Profile.ConnectionSettings.client == BattleNetGame.W3XP ||
                 Profile.ConnectionSettings.client == BattleNetGame.STAR ||
                 Profile.ConnectionSettings.client == BattleNetGame.SEXP)&&
                Profile.ConnectionSettings.warden == WardenType.Internal))
                    client.WardenHandler = null;

            Action a = () =>
            {
                // Produces a line such as "[BNET] Disconnected " followed by the message text.
                Chat.Add(new ChatItem { message = string.Format("[{0}] {1} {2}", sck, sckEvent, message) });
            };
            Application.Current.Dispatcher.BeginInvoke(a);
        }


        /// <summary>
        /// Can be called again after the profile's connection settings change. Each call adds
        /// another "Bot Loaded" line, recomputes the tags and opens a new UserDatabaseList.
        /// </summary>
        public void Reload()
        {
            Server sv = ServerDatabase.Find(Profile.ConnectionSettings.bnet_server);

            //if no server is found, create a custom one
            if (sv == null)
                sv = new Server(Profile.ConnectionSettings.bnet_server, Profile.ConnectionSettings.bnet_server, "@Custom", "@Custom3", "Server");

            // WarCraft III clients treat the WAR3 tag as their own realm tag and all other clients
            // use the legacy tag. ServerTag1 is the tag Show_Realm_Always appends.
            if (Profile.ConnectionSettings.client == BattleNetGame.WAR3 ||
                Profile.ConnectionSettings.client == BattleNetGame.W3XP)
            {
                Profile.ServerTag1 = sv.WAR3Tag;
                Profile.ServerTag2 = sv.LegacyTag;

                // Both branches make the same call. Only the tag order differs, so
                // Show_Realm_Always appends WAR3Tag for the WarCraft III clients and LegacyTag for
                // the others.
                Items.FormattedUsername = this.FormatUserName(Profile.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
            }
            else
            {
                Profile.ServerTag1 = sv.LegacyTag;
                Profile.ServerTag2 = sv.WAR3Tag;

                Items.FormattedUsername = this.FormatUserName(Profile.ConnectionSettings.username, FormatUserNameType.Show_Realm_Always);
            }

            Chat.Add(new ChatItem() { message = "Bot Loaded... " + Items.FormattedUsername });

            // Gives a text such as "name@server:port", built from the formatted name and the
            // connection settings.
            CurrentState = string.Format("{0}@{1}:{2}", Items.FormattedUsername, Profile.ConnectionSettings.bnet_server, Profile.ConnectionSettings.bnet_port);
            // The user database path is relative and is built from the profile's ConfigFile name,
            // so each profile reads its own XML file.
            UserDB = new UserDatabaseList(@"Databases\" + Profile.ConfigFile + ".xml", Profile.ServerTag1, Profile.ServerTag2);
        }

        /// <summary>
        /// Runs on every change, including the Clear on a channel join. An empty list shows
        /// "Offline", and a channel with 5 users shows "ChannelName (5)".
        /// </summary>
        void Channel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Channel.Count > 0)
                Items.ChannelInfo = string.Format("{0} ({1})", CurrentChannel,Channel.Count);
            else
                Items.ChannelInfo = "Offline";
        }

        /// <summary>
        /// Trims the chat log. Only an Add triggers it, so the RemoveAt it performs doesn't start
        /// another trim. Posting the removal through the dispatcher keeps it out of the
        /// collection's own change notification.
        /// </summary>
        void Chat_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    Action a = () =>
                    {
                        // Removes at most one line per added line. With a LineLimit of 3, adding a
                        // fourth line removes the oldest and leaves 3.
                        if (Chat.Count > Profile.BotSettings.LineLimit)
                            Chat.RemoveAt(0);
                    };
                    Application.Current.Dispatcher.BeginInvoke(a);
                }
            
        }

        /// <summary>
        /// The o array's layout depends on evt. Talk and Emote carry a UserItem, the text and a
        /// flag for the bot's own messages in o[0] to o[2]. ChannelJoined carries the flags in o[1]
        /// and the channel name in o[3], and the generic messages carry their text in o[3].
        /// </summary>
        void client_HandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o)
        {
            Action a = () =>
            {
                switch(evt)
                {
                    case BattleNetChatEventID.Talk:
                        // Only channel talk checks the argument count. The other cases cast o[0], o[1]
                        // or o[3] directly, and a shorter array throws inside the dispatched
                        // action.
                        if (o.Length != 4)
                            return;

                        UserItem user = (UserItem)o[0];
                        string message = (string)o[1];
                        bool isTheBot = (bool)o[2];

                        // Messages the bot itself sent and empty messages are not added to the
                        // log.
                        if (!isTheBot && !string.IsNullOrEmpty(message))
                        {
                            Chat.Add(new ChatItem() { message = (string)o[1], user = user.User.Name });
                        }
                    break;
                    case BattleNetChatEventID.Emote:
                       user = (UserItem)o[0];
                       message = (string)o[1];
                       isTheBot = (bool)o[2];

                        if (!isTheBot && !string.IsNullOrEmpty(message))
                        {
                            // An emote is shown wrapped in angle brackets, so "waves" appears as
                            // "<waves>".
                            Chat.Add(new ChatItem() { message = "<"+(string)o[1]+">", user = user.User.Name });
                        }
                    break;
                    case BattleNetChatEventID.Whisper:

                        user = (UserItem)o[0];
                        // Incoming whispers skip the own-message and empty-text checks and are
                        // always logged, with the sender prefixed by "From: ".
                        Chat.Add(new ChatItem() { message = (string)o[1], user = "From: " + user.User.Name });

                    break;
                    case BattleNetChatEventID.WhisperSent:
                        
                        // An outgoing whisper carries a BattleNetFormatUser, not a UserItem, so
                        // its name comes from u.Name.
                        BattleNetFormatUser u = (BattleNetFormatUser)o[0];

                        Chat.Add(new ChatItem() { message = (string)o[1], user = "To: " + u.Name });
                        break;
                    case BattleNetChatEventID.ChannelJoined:

                        // The channel flags enum is turned into a string and passed through
                        // RemoveUnderScore before it is shown.
                        Chat.Add(new ChatItem() { message = string.Format("Joined channel {0} with the flags of ({1})", (string)o[3], ConnectionFunctions.RemoveUnderScore(((BattleNetChannelFlags)o[1]).ToString())) });

                        // Clearing drops the previous channel's users. The ChannelInfo text falls
                        // to "Offline" until the first Join or ShowUser for the new channel fills
                        // the list again.
                        Channel.Clear();
                        CurrentChannel = (string)o[3];

                    break;


                    case BattleNetChatEventID.Leave:
                        user = (UserItem)o[0];

                        // Matches on the raw name, not the formatted username. The break after
                        // Remove is required, because going on with a foreach over a collection
                        // that has just changed throws.
                        foreach (ChannelItem chItem in Channel)
                        {
                            //if name matches
                            if (chItem.name == user.User.Name)
                            {
                                Channel.Remove(chItem);
                                break;
                            }
                        }

                    break;
                    case BattleNetChatEventID.UserFlags:

                        // A flag change removes the user's entry and re-adds it so the new flags
                        // show. A user who isn't an operator or representative moves to the end of
                        // the list.
                        user = (UserItem)o[0];

                            foreach (ChannelItem chItem in Channel)
                            {
                                //if name matches
                                if (chItem.name == user.User.Name)
                                {
                                    Channel.Remove(chItem);
                                    break;
                                }
                            }

                            // Operators and representatives go to index 0, so they stay at the
                            // top. Each entry keeps the raw name for matching and the formatted
                            // name for display.
                            if (user.User.IsOperator || user.User.IsRepresentative)
                                Channel.Insert(0, new ChannelItem() { username = FormatUserName(user.User.Name, Profile.BotSettings.UserRealmFormat), name = user.User.Name, flags = user.User.Flags, client = user.User.Client, ping = user.User.Ping });
                            else
                                Channel.Add(new ChannelItem() { username = FormatUserName(user.User.Name, Profile.BotSettings.UserRealmFormat), name = user.User.Name, flags = user.User.Flags, client = user.User.Client, ping = user.User.Ping });
                        

                    break;
                    case BattleNetChatEventID.Join:
                    case BattleNetChatEventID.ShowUser:

                        // Only the most recent joined name is remembered. An existing entry is
                        // replaced only when the same name arrives twice in a row; otherwise a new
                        // entry is added.
                        user = (UserItem)o[0];
                        
                        //check if alreaddy added, stop stacking from bnet
                        if (LastUser == user.User.Name)
                        {
                            foreach (ChannelItem chItem in Channel)
                            {
                                //if name matches
                                if (chItem.name == user.User.Name)
                                {
                                    Channel.Remove(chItem);
                                    break;
                                }
                            }
                        }
                        else
                            LastUser = user.User.Name;

                        if (user.User.IsOperator || user.User.IsRepresentative)
                            Channel.Insert(0, new ChannelItem() { username = FormatUserName(user.User.Name, Profile.BotSettings.UserRealmFormat), name = user.User.Name, flags = user.User.Flags, client= user.User.Client, ping = user.User.Ping });
                        else
                            Channel.Add(new ChannelItem() { username = FormatUserName(user.User.Name, Profile.BotSettings.UserRealmFormat), name = user.User.Name, flags = user.User.Flags, client = user.User.Client, ping = user.User.Ping });
                        
                    break;
                    case BattleNetChatEventID.ChannelFull:
                    case BattleNetChatEventID.ChannelDoesNotExist:
                    case BattleNetChatEventID.ChannelRestricted:
                    case BattleNetChatEventID.InformationEvent:
                    case BattleNetChatEventID.ErrorEvent:

                    case BattleNetChatEventID.Broadcast:

                    default:
                        // Every case from ChannelFull down falls through to this one and logs the
                        // event name with the text in o[3], for example "[ChannelFull] text".
                        Chat.Add(new ChatItem(){message = string.Format("[{0}] {1}", evt, (string)o[3])});
                        break;
                }
            };

            Application.Current.Dispatcher.BeginInvoke(a);
        }

        void client_HandleBattleNetLogonEvents(string user, BattleNetLoginEventID evt, string info)
        {
            Action a = () =>
            {
                // The user argument is not shown; only the event and the info text go into the
                // chat log.
                Chat.Add(new ChatItem() { message = string.Format("[{0}] {1}", evt, info) });
            };

            Application.Current.Dispatcher.BeginInvoke(a);
        }


        public string FormatUserName(string username, FormatUserNameType format)
        {
            string lower = username.ToLower();
            string lowerTag1 = Profile.ServerTag1.ToLower();
            string lowerTag2 = Profile.ServerTag2.ToLower();

            switch (format)
            {
                case FormatUserNameType.Hide_Realm_Always:

                    // ServerTag1 is checked before ServerTag2, so only one tag is ever removed.
                    if (lower.EndsWith(lowerTag1))
                        return username.Substring(0, username.Length - lowerTag1.Length);
                    else if (lower.EndsWith(lowerTag2))
                        return username.Substring(0, username.Length - lowerTag2.Length);
                    else
                        break;
                
                case FormatUserNameType.Show_Realm_Always:
                    // A name that already ends with either tag is left as it is, so a name with
                    // the other realm's tag never gets a second tag.
                    if (!lower.EndsWith(lowerTag1) && !lower.EndsWith(lowerTag2))
                        return username + this.Profile.ServerTag1;
                    else
                        break;
    
                // ServerTag1 is taken out of the name wherever it appears.
                case FormatUserNameType.StrippedContains:
                    // IndexOf finds only the first occurrence, so a tag that appears twice is
                    // removed once.
                    if (lower.Contains(lowerTag1))
                        return username.Remove(lower.IndexOf(lowerTag1, StringComparison.Ordinal), lowerTag1.Length);
                    else
                        break;

            }
                
            return username;
        }

        public void Connect()
        {
            // Only starts the client's connection. All results come back through the handlers
            // attached in the constructor.
            client.Connect();
        }

    }


    /// <summary>
    /// One chat log line. The timestamp is fixed when the item is created, not when it is
    /// displayed.
    /// </summary>
    public class ChatItem
    {
        private string _user;
        /// <summary>
        /// The getter adds a leading space, so an item with no user reads as a single space.
        /// </summary>
        public string user {get{return " "+_user;}set{_user = value;}}
        public string message {get;set;}
        /// <summary>
        /// Formatted as the long time string followed by " |".
        /// </summary>
        public string timestamp { get { return _timestamp.ToLongTimeString() + " |"; } }
        public DateTime _timestamp = DateTime.Now;
    }
    /// <summary>
    /// Wraps one collection. BotProfile uses only its Items value, taken from a new instance.
    /// </summary>
    public class ChatDatabase
    {
        public ObservableCollection<ChatItem> Items { get { return iList; } set { lock (LockList) { iList = value; } } }

        private ObservableCollection<ChatItem> iList = new ObservableCollection<ChatItem>();
        private object LockList = new object();
    }

    /// <summary>
    /// One entry in the channel user list, with display values derived from the user's flags and
    /// ping.
    /// </summary>
    public class ChannelItem
    {

        public string name{get;set;}
        public string username{get;set;}
        public long ping{get;set;}
        /// <summary>
        /// The checks run in a fixed order, and the result feeds the ping display.
        /// </summary>
        public FormalPing FormalPing
        {
            get
            {
                // The no-UDP flag overrides the measured ping. Otherwise 0 shows Zero, 1 to 199
                // shows one bar, each further 100 adds a bar (350 gives three bars), 600 or more
                // gives six, and a negative ping also shows six.
                if (this.flags.HasFlag(BattleNetUserFlags.No_UDP_Support))
                        return FormalPing.NoUDP;

                if(ping == 0)
                    return FormalPing.Zero;
                else if (ping >= 600)
                    return FormalPing.SixBars;
                else if (ping >= 500)
                    return FormalPing.FiveBars;
                else if (ping >= 400)
                    return FormalPing.FourBars;
                else if (ping >= 300)
                    return FormalPing.ThreeBars;
                else if (ping >= 200)
                    return FormalPing.TwoBars;
                else if (ping > 0)
                    return FormalPing.OneBar;
                else if (ping < 0)
                    return FormalPing.SixBars;
                else
                    return FormalPing.Zero;
            }
        }
        public BattleNetUserFlags flags{get;set;}
        /// <summary>
        /// The role flags take priority over the stored client string, in the order BREP, CHOP,
        /// IGNR. An operator who is also squelched shows "CHOP".
        /// </summary>
        public string client { 
            get
            {
                if (this.flags.HasFlag(BattleNetUserFlags.Blizzard_Representative))
                    return "BREP";
                else if (this.flags.HasFlag(BattleNetUserFlags.Channel_Operator))
                    return "CHOP";
                else if (this.flags.HasFlag(BattleNetUserFlags.Squelched))
                    return "IGNR";
                else
                    return this._client;
            }
                set { this._client = value; }
        }
        private string _client;
    }
    public class ChannelDatabase
    {
        public ObservableCollection<ChannelItem> Items { get { return iList; } set { lock (LockList) { iList = value; } } }

        private ObservableCollection<ChannelItem> iList = new ObservableCollection<ChannelItem>();
        private object LockList = new object();
    }
    /// <summary>
    /// Backed by a byte with OneBar as 0, so default(FormalPing) is OneBar, not Zero.
    /// </summary>
    public enum FormalPing : byte
    {
        OneBar,
        TwoBars,
        ThreeBars,
        FourBars,
        FiveBars,
        SixBars,
        NoUDP,
        Zero
    }

    public static class WardenFunctions
    {
        /// <summary>
        /// A static field, so all profiles in the process share the one value. It starts at 0.
        /// </summary>
        public static int wardenindex = 0;
    }
}
