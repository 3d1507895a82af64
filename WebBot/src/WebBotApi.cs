using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Timers;

namespace WebBot
{
    /// <summary>
    /// The WebBot API
    /// </summary>
    internal class WebBotApi : IDisposable
    {
        /// <summary>
        /// The webbot login
        /// </summary>
        public WebBotSettings Login
        {
            get
            {
                return Plugin.Login;
            }
            set
            {
                Plugin.Login = value;
            }
        }
        /// <summary>
        /// The plugin
        /// </summary>
        public Plugin Plugin { get; set; }
        /// <summary>
        /// The host
        /// </summary>
        public IHost Host
        {
            get
            {
                return Plugin.Host;
            }
            set
            {
                Plugin.Host = value;
            }
        }
        /// <summary>
        /// The Battle.net client
        /// </summary>
        public BattleNetClient Client
        {
            get
            {
                return Plugin.Host.Client;
            }
            set
            {
                Plugin.Host.Client = value;
            }
        }

        /// <summary>
        /// Gets or sets the time of the last new joined you saw
        /// </summary>
        public long NewChannelTime { get; set; }
        /// <summary>
        /// Gets or sets the web queue.
        /// </summary>
        /// <value>
        /// The web queue.
        /// </value>
        public Queue<WebBotUrl> WebQueue { get; set; }
        /// <summary>
        /// Gets or sets the channel timer.
        /// </summary>
        /// <value>
        /// The channel timer.
        /// </value>
        public System.Timers.Timer ChannelTimer { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [new channel].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [new channel]; otherwise, <c>false</c>.
        /// </value>
        public bool NewChannel { get; set; }
        /// <summary>
        /// Gets or sets the channel count.
        /// </summary>
        /// <value>
        /// The channel count.
        /// </value>
        public int ChannelCount { get; set; }
        /// <summary>
        /// Gets or sets the queue check.
        /// </summary>
        /// <value>
        /// The queue check.
        /// </value>
        public int QueueCheck { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show whispers].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show whispers]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowWhispers { get; set; }
        /// <summary>
        /// Gets or sets the delegates for web events.
        /// </summary>
        /// <value>
        /// The web events.
        /// </value>
        private Dictionary<FunctionID, HandleWebEvents> WebEvents { get; set; }
        /// <summary>
        /// Gets or sets the chat event handles.
        /// </summary>
        /// <value>
        /// The chat events.
        /// </value>
        private Dictionary<BattleNetChatEventID, HandleChatEvents> ChatEvents { get; set; }
        /// <summary>
        /// Gets or sets the web handle.
        /// </summary>
        /// <value>
        /// The web handle.
        /// </value>
        private AsyncCallback HandleWebRequest { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WebBotApi"/> is busy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if busy; otherwise, <c>false</c>.
        /// </value>
        private bool WebStatus { get; set; }
        /// <summary>
        /// Gets or sets the web urls being processed.
        /// </summary>
        /// <value>
        /// The being processed.
        /// </value>
        private List<WebBotUrl> beingProcessed { get; set; }
        /// <summary>
        /// Gets the urls being processed.
        /// </summary>
        /// <value>
        /// The urls being processed.
        /// </value>
        public List<WebBotUrl> BeingProcessed
        {
            get
            {
                return beingProcessed;
            }
            set
            {
                lock (lockProcessed)
                {
                    beingProcessed = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the locker for processed.
        /// </summary>
        /// <value>
        /// The lock processed.
        /// </value>
        private object lockProcessed { get; set; }
        /// <summary>
        /// Gets or sets the news counter.
        /// </summary>
        /// <value>
        /// The news count.
        /// </value>
        private int NewsCount { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WebBotApi"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotApi"/> class.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        public WebBotApi(Plugin plugin)
        {
            //Object declaration
            NewsCount = 1;
            // lockProcessed must exist before BeingProcessed is assigned, because that setter
            // locks on it and locking on null throws.
            lockProcessed = new object();
            BeingProcessed = new List<WebBotUrl>();
            HandleWebRequest = new AsyncCallback(HandleHttp);
            WebEvents = new Dictionary<FunctionID, HandleWebEvents>();
            // Replies whose FunctionID has no entry here are read and dropped. Only login and
            // chat-poll replies are acted on.
            WebEvents.Add(FunctionID.Login, HandleLogin);
            WebEvents.Add(FunctionID.GetChat, HandleGetChat);
            ChatEvents = new Dictionary<BattleNetChatEventID, HandleChatEvents>();
            // Errors and broadcasts share one handler, so both reach the webbot as ErrorMessage.
            ChatEvents.Add(BattleNetChatEventID.ErrorEvent, ChatHandleError);
            ChatEvents.Add(BattleNetChatEventID.Emote, ChatHandleEmote);
            ChatEvents.Add(BattleNetChatEventID.ChannelJoined, ChatHandleChannel);
            ChatEvents.Add(BattleNetChatEventID.Broadcast, ChatHandleError);
            ChatEvents.Add(BattleNetChatEventID.InformationEvent, ChatHandleInfo);
            // Sent talk is relayed as an information line, separate from the SelfTalk message
            // queued in Client_HandleMessageSentToBnet.
            ChatEvents.Add(BattleNetChatEventID.SentTalk, ChatHandleInfo);
            ChatEvents.Add(BattleNetChatEventID.Join, ChatHandleJoin);
            ChatEvents.Add(BattleNetChatEventID.Leave, ChatHandleLeave);
            ChatEvents.Add(BattleNetChatEventID.Talk, ChatHandleTalk);
            ChatEvents.Add(BattleNetChatEventID.UserFlags, ChatHandleFlags);
            ChatEvents.Add(BattleNetChatEventID.Whisper, ChatHandleWhisperFrom);
            ChatEvents.Add(BattleNetChatEventID.WhisperSent, ChatHandleWhisperTo);

            //Host assignment
            Plugin = plugin;

            //Object assignment
            WebQueue = new Queue<WebBotUrl>();
            // One tick every 350 ms drives everything: at most one request is sent per tick, a
            // chat poll is queued every 26 ticks, and the channel list is sent after a countdown
            // of ticks.
            ChannelTimer = new System.Timers.Timer();
            ChannelTimer.Interval = 350;
            ChannelTimer.Elapsed += ChannelTimer_Elapsed;
            // The timer stays stopped until SendLogin, so nothing is sent before a login has been
            // queued.
            ChannelTimer.Stop();
            //Events
            Client.HandleNewsEvent += Client_HandleNewsEvent;
            Client.HandleBattleNetChatEvents += Client_HandleBattleNetChatEvents;
            Client.HandleMessageSentToBnet += Client_HandleMessageSentToBnet;
            Client.HandleBattleNetProfile += Client_HandleBattleNetProfile;
            Host.EventPluginAddChat += Host_EventPluginAddChat;
            Enabled = true;
        }
        /// <summary>
        /// Restarts the WebBot api.
        /// </summary>
        public void Restart()
        {
            // Requests queued before the restart are dropped, so the login queued by SendLogin
            // goes out first.
            lock (WebQueue)
                WebQueue.Clear();
            BeingProcessed.Clear();
            // WebStatus is the single in-flight gate. Clearing it lets the timer send again even
            // if an earlier reply never arrived.
            WebStatus = false;
            Enabled = true;
            SendLogin();
        }

        private void Client_HandleBattleNetProfile(BattleNetProfile userprofile)
        {
            // Only the logon profile is relayed; other profile requests are ignored.
            if (userprofile.ProfileType == BattleNetProfileRequestType.UserLogon)
            {
                SendWebBotChatOnly(Color.Brown, "Account Created: " + userprofile.AccountCreated.ToLongDateString() + " " + userprofile.AccountCreated.ToLongTimeString());
                SendWebBotChatOnly(Color.Brown, "Last Logon: " + userprofile.LastLogon.ToLongDateString() + " " + userprofile.LastLogon.ToLongTimeString());
                SendWebBotChatOnly(Color.Brown, "Last Logoff: " + userprofile.LastLogoff.ToLongDateString() + " " + userprofile.LastLogoff.ToLongTimeString());
                SendWebBotChatOnly(Color.Brown, "Total Time Logged: " + Functions.FormatTime(userprofile.TotalTimeLogged));
            }
        }
        private void SendWebBotChatOnly(Color color, string format, params object[] args)
        {
            SendWebBotChatOnly(color, string.Format(format, args));
        }
        private void SendWebBotChatOnly(Color color, string text)
        {
            // The colour is sent as an HTML colour, e.g. Color.Gray becomes "Gray".
            var Message = new WebBotFunction(Login, FunctionID.WebBotOnlyMessage);
            Message.AddTime();
            Message.AddQuery("color", ColorTranslator.ToHtml(color));
            Message.AddQuery("t", text);
            Enqueue(Message);
        }
        private void Client_HandleNewsEvent(object sender, NewsEventArgs e)
        {
            int i;
            // Entries is read by index up to TotalEntries, which must not exceed its length.
            for (i = 0; i != e.TotalEntries; i++)
            {
                var news = e.Entries[i];
                // An empty gray line separates news entries on the webbot.
                SendWebBotChatOnly(Color.Gray, "");
                // Undated entries (ticks 0 or 1) get no header and do not advance NewsCount.
                // NewsCount starts at 1 and keeps counting across news events.
                if (news.Timestamp.Ticks > 1)
                {
                    SendWebBotChatOnly(Color.Turquoise, "News entry {0} on {1} {2}", NewsCount++, news.Timestamp.ToLongDateString(), news.Timestamp.ToLongTimeString());
                }
                // Each line of a multi-line entry is sent as its own message.
                var lines = news.News.Split("\n".ToCharArray());
                for (int j = 0; j < lines.Length; j++)
                {
                    SendWebBotChatOnly(Color.Gray, lines[j]);
                }
            }
        }


        /// <summary>
        /// Clears the chat on the webbot.
        /// </summary>
        public void ClearChat()
        {
            var message = new WebBotFunction(Login, FunctionID.ClearFunction);
            // The c value selects what the webbot clears: "clr chat" here, and "clr channel" on
            // login and on channel change.
            message.AddQuery("c", "clr chat");
            Enqueue(message);
            SendWebBotChatOnly(Color.Gold, "[WebBot] Chat Cleared!");
        }
        /// <summary>
        /// Handles the EventPluginAddChat event of the Host control.
        /// </summary>
        /// <param name="plug">The plugins.</param>
        /// <param name="color">The color.</param>
        /// <param name="Text">The text.</param>
        private void Host_EventPluginAddChat(IPlugin plug, Color color, string Text)
        {
            // Chat added by other plugins is mirrored to the webbot; this plugin's own lines are
            // not.
            if (plug != Plugin)
            {
                SendWebBotChatOnly(color, Text);
            }
        }

        /// <summary>
        /// Handles the Elapsed event of the ChannelTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void ChannelTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While disconnected nothing is sent or polled, but the channel countdown below still
            // advances.
            if (Client.IsConnected)
            {
                if (!Enabled)
                    return;
                // At most one request is in flight. WebStatus stays true until HandleHttp has
                // handled a reply.
                if (WebQueue.Count > 0 && !WebStatus)
                {
                    WebBotUrl p;
                    lock (WebQueue)
                        p = WebQueue.Dequeue();
                    WebStatus = true;
                    // The request runs asynchronously, and HandleHttp receives this WebBotUrl as
                    // its state.
                    p.Process().BeginGetResponse(HandleWebRequest, p);
                    BeingProcessed.Add(p);
                }

                // Only the oldest in-flight entry is checked. Once it is more than 59 s old, a
                // reconnect is requested on every tick until it is removed.
                if (BeingProcessed.Count > 0 && BeingProcessed[0].Resend)
                {
                    Plugin.StartReconnect();
                }

                QueueCheck++;
                // A chat poll is queued every 26 ticks, about 26 × 350 ms = 9.1 s. It joins the
                // back of the queue, so it waits behind pending sends.
                if (QueueCheck > 25)
                {
                    Enqueue(new WebBotUrl(Login));
                    QueueCheck = 0;
                }
            }
            // The user list goes out on the 17th tick after ProcessNewChannel (the count runs 0 to
            // 16), about 17 × 350 ms ≈ 6 s later, giving the channel's user list time to fill.
            if (NewChannel && ChannelCount > 15)
            {
                ChannelProcess();
            }
            else if (NewChannel)
            {
                ChannelCount++;
            }
        }

        /// <summary>
        /// Processes the new channel.
        /// </summary>
        private void ChannelProcess()
        {
            // With an empty user list NewChannel stays set, so this retries on every tick until
            // someone is listed.
            if (Client.UserList.UsersInChannel.Count >= 1)
            {
                NewChannel = false;
                ChannelCount = 0;
                var message = new WebBotFunction(Login, FunctionID.UserShown);

                // Query keys are 1-based: user1, user2, and so on.
                int i = 1;
                foreach (var user in Client.UserList.UsersInChannel)
                {
                    // Each value is space-separated in the order name, ping, client, flags, clan.
                    message.AddQuery(string.Format("user{0}", i++), string.Format("{0} {1} {2} {3} {4}", user.User.Name, user.User.Ping, user.User.Client, WebBotFlags(user.User), user.User.Clan));
                }
                Enqueue(message);
            }
        }

        /// <summary>
        /// Handles the login.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleLogin(string result)
        {
            Host.AddChat(Color.Gold, result ?? "");
            // Any reply not starting with "Invalid Password" counts as a successful login.
            if (!result.StartsWith("Invalid Password"))
            {
                // The queue is FIFO with one request at a time, so the webbot sees these in order:
                // clear channel, server, version, then the current channel.
                var message = new WebBotFunction(Login, FunctionID.ClearFunction);
                message.AddQuery("c", "clr channel");
                Enqueue(message);
                message = new WebBotFunction(Login, FunctionID.SetServer);
                message.AddQuery("s", Client.Settings.bnet_server);
                Enqueue(message);
                message = new WebBotFunction(Login, FunctionID.SetBotVersion);
                message.AddQuery("v", Functions.BotVersion);
                Enqueue(message);
                if (Client.IsConnected)
                {
                    ProcessNewChannel();
                }
            }
        }
        /// <summary>
        /// Handles the get chat command
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleGetChat(string result)
        {
            if (!string.IsNullOrEmpty(result))
            {
                // The poll reply holds one chat line per newline.
                var sp = result.Split("\n".ToCharArray());
                foreach (var chat in sp)
                {
                    // Empty lines are skipped, and lines run as local commands are not sent as
                    // chat.
                    if (!string.IsNullOrEmpty(chat) && !isCommand(chat))
                    {
                        // Lines arrive URL-encoded and are decoded before being sent to
                        // Battle.net.
                        Client.EnqueueMessage(System.Web.HttpUtility.UrlDecode(chat));
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether this is a command
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private bool isCommand(string message)
        {
            // With ProcessCommands off, every line goes out as chat, slash commands included.
            if (!Login.ProcessCommands)
                return false;
            string arguments = null, command = null;
            if (!message.StartsWith("/"))
                return false;
            char[] c = " ".ToCharArray();
            if (message.Contains(' '))
            {
                var strs = message.Split(c, 2);
                if (strs.Length == 0)
                {
                    arguments = null;
                    command = message.ToLower().Substring(1);
                }
                else
                {
                    arguments = strs[1];
                    command = strs[0].ToLower().Substring(1);
                }
            }
            else
            {
                command = message.ToLower().Substring(1);
            }

            // A bare "/" yields an empty command and is sent as chat.
            if (string.IsNullOrEmpty(command))
                return false;
            // Lookup uses the upper-case command name. Text after the first space is passed as the
            // arguments.
            if (Host.CommandDictionary.ContainsKey(command.ToUpper()))
            {
                // The command runs as a placeholder user named "null" with normal flags, at
                // CommandLocation.Channel.
                Host.CommandDictionary[command.ToUpper()](command.ToUpper(), new UserItem(
                    new BattleNetFormatUser("null", 0, BattleNetUserFlags.Normal, null)), arguments, CommandLocation.Channel);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Handles the HTTP.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void HandleHttp(IAsyncResult sender)
        {
            try
            {
                var packet = (WebBotUrl)sender.AsyncState;
                string result;
                using (var streamReader = new System.IO.StreamReader(packet.Request.GetResponse().GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
                // An HTML reply containing "error" returns here before WebStatus is cleared, so
                // sending stays paused. The entry stays in BeingProcessed and, once 59 s old,
                // triggers the reconnect in ChannelTimer_Elapsed.
                if (result.StartsWith("<") && result.ToLower().Contains("error"))
                {
                    return;
                }
                if (WebEvents.ContainsKey(packet.ID))
                    WebEvents[packet.ID](result);
                // Clearing the flag lets the next tick send the next queued request.
                WebStatus = false;
                BeingProcessed.Remove(packet);
            }
            catch (WebException)
            {
                Host.AddChat(Color.Gold, "Unable to contact webbot server. Attempting to reconnect in five minutes!");
                Plugin.StartReconnect();
                // WebStatus stays true, so nothing more is sent until Restart clears it.
                WebStatus = true;
            }
        }
        /// <summary>
        /// Handles the HandleMessageSentToBnet event of the Client control.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Client_HandleMessageSentToBnet(string message)
        {
            var fct = new WebBotFunction(Login, FunctionID.SelfTalk);
            fct.AddTime();
            fct.AddQuery("n", Client.UniqueUserName);
            fct.AddQuery("t", message);
            Enqueue(fct);
        }
        /// <summary>
        /// Send login
        /// </summary>
        private void SendLogin()
        {
            var message = new WebBotFunction(Login, FunctionID.Login);
            Enqueue(message);
            // Starting a running timer has no effect, so repeated logins keep one timer.
            ChannelTimer.Start();
        }

        #region ChatHandlers
        /// <summary>
        /// Flags sent by the webbot.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        private string WebBotFlags(BattleNetFormatUser user)
        {
            // Only two flag values are sent: "2" for operators and "0" for everyone else.
            if (user.IsOperator)
            {
                return "2";
            }
            else
            {
                return "0";
            }
        }
        /// <summary>
        /// Handles the flags of the user
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleFlags(params object[] args)
        {
            var user = (UserItem)args[0];
            // Only updates for users who are operators are sent; other flag changes are dropped.
            if (user.User.IsOperator)
            {
                var message = new WebBotFunction(Login, FunctionID.FlagUpdate);
                message.AddQuery("n", user.User.Name);
                Enqueue(message);
            }
        }
        /// <summary>
        /// Handles the Join event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleJoin(params object[] args)
        {
            var user = (UserItem)args[0];
            var message = new WebBotFunction(Login, FunctionID.UserJoin);
            message.AddTime();
            message.AddQuery("n", user.User.Name);
            message.AddQuery("cl", user.User.Client);
            message.AddQuery("pi", user.User.Ping.ToString());
            message.AddQuery("fl", WebBotFlags(user.User));
            message.AddQuery("ch", Client.CurrentChannel);
            message.AddQuery("ct", user.User.Clan);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the Leave event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleLeave(params object[] args)
        {
            var user = (UserItem)args[0];
            var message = new WebBotFunction(Login, FunctionID.UserLeave);
            message.AddTime();
            message.AddQuery("n", user.User.Name);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the Talk event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleTalk(params object[] args)
        {
            var user = (UserItem)args[0];
            var message = new WebBotFunction(Login, FunctionID.UserTalk);
            message.AddTime();
            message.AddQuery("n", user.User.Name);
            message.AddQuery("t", (string)args[1]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the Emote event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleEmote(params object[] args)
        {
            var user = (UserItem)args[0];
            var message = new WebBotFunction(Login, FunctionID.UserEmote);
            message.AddTime();
            message.AddQuery("n", user.User.Name);
            message.AddQuery("t", (string)args[1]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the Error event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleError(params object[] args)
        {
            var message = new WebBotFunction(Login, FunctionID.ErrorMessage);
            message.AddTime();
            // Error, broadcast and information events carry their text at args[3].
            message.AddQuery("t", (string)args[3]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the information events of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleInfo(params object[] args)
        {
            var message = new WebBotFunction(Login, FunctionID.InformationMessage);
            message.AddTime();
            message.AddQuery("t", (string)args[3]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the WhisperFrom event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleWhisperFrom(params object[] args)
        {
            var message = new WebBotFunction(Login, FunctionID.WhisperFrom);
            var user = (UserItem)args[0];
            message.AddTime();
            message.AddQuery("fr", user.User.Name);
            message.AddQuery("t", (string)args[1]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the WhisperTo event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleWhisperTo(params object[] args)
        {
            var message = new WebBotFunction(Login, FunctionID.WhisperTo);
            // Sent whispers pass a BattleNetFormatUser, not a UserItem like the other handlers.
            var user = (BattleNetFormatUser)args[0];
            message.AddTime();
            message.AddQuery("to", user.Name);
            message.AddQuery("t", (string)args[1]);
            Enqueue(message);
        }
        /// <summary>
        /// Handles the Channel event of the Client control.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void ChatHandleChannel(params object[] args)
        {
            ProcessNewChannel();
        }
        #endregion
        /// <summary>
        /// Handles the chat events.
        /// </summary>
        /// <param name="evt">The chat event identifier.</param>
        /// <param name="o">The event arguments.</param>
        private void Client_HandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o)
        {
            // Chat events without a handler are ignored.
            if (ChatEvents.ContainsKey(evt))
                ChatEvents[evt](o);
        }
        /// <summary>
        /// Processes the new channel.
        /// </summary>
        private void ProcessNewChannel()
        {
            // This starts the countdown in ChannelTimer_Elapsed that later sends the user list.
            NewChannel = true;
            ChannelCount = 0;
            // The channel is cleared before the join is queued, so the new channel starts empty on
            // the webbot.
            var message = new WebBotFunction(Login, FunctionID.ClearFunction);
            message.AddQuery("c", "clr channel");
            Enqueue(message);
            message = new WebBotFunction(Login, FunctionID.JoinChannel);
            // The stamp uses the local long time format, the same as AddTime.
            message.AddQuery("d", DateTime.Now.ToLongTimeString());
            message.AddQuery("ch", Client.CurrentChannel);
            Enqueue(message);
        }
        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        private void Enqueue(WebBotUrl item)
        {
            // Chat events, the timer and web replies come on different threads.
            lock (WebQueue)
                WebQueue.Enqueue(item);
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public void Disconnect()
        {
            // Only the timer checks Enabled, so events keep being queued and are sent once Restart
            // enables it again.
            Enabled = false;
        }
        #region Delegates
        private delegate void HandleChatEvents(params object[] args);
        private delegate void HandleWebEvents(string result);
        #endregion

        /// <summary>
        /// Dispose of this API.
        /// </summary>
        public void Dispose()
        {
            Host.EventPluginAddChat -= Host_EventPluginAddChat;
            ChannelTimer.Elapsed -= ChannelTimer_Elapsed;

            Client.HandleBattleNetChatEvents -= Client_HandleBattleNetChatEvents;
            Client.HandleMessageSentToBnet -= Client_HandleMessageSentToBnet;
            Client.HandleNewsEvent -= Client_HandleNewsEvent;

            ChannelTimer.Stop();
            ChannelTimer.Dispose();

            // WebStatus is left true, so an Elapsed callback still pending cannot send.
            WebStatus = true;
        }
    }
}
