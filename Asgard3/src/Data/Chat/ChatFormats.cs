/*
 * Builds chat lines and keeps them in a capped list that drives a rich-text chat view. Each
 * ChatItem subclass turns an event into Args, a flat array of alternating Color and string values,
 * by calling Process in its constructor. ChatDocument stores items, trims the oldest ones once the
 * list passes LineLimit, logs them, and appends them to its RTBControl when shown. RegenerateData
 * rebuilds the whole view by passing each item's Args through RTFLib, which casts them pair by
 * pair.
 */
using System;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;
using static Asgard3.Core.Functions;
using Asgard3.Data.RTF;
using Asgard3.IO;
using Asgard3.UserControls;

namespace Asgard3.Data.Chat
{
    /// <summary>
    /// Each subclass constructor first runs the parameterless ChatItem constructor, which stamps
    /// Time and sets ShallLog to true, and only then sets Id and Args.
    /// </summary>
    public class ChatItemError : ChatItem
    {
        public ChatItemError(Bot bot, string message)
        {
            Id = ChatItemId.Error;
            Instance = bot;
            Process(System.Drawing.Color.Red, message);
        }
    }

    public class ChatItemInformation : ChatItem
    {
        public ChatItemInformation(Bot bot, string message)
        {
            Id = ChatItemId.Information;
            Instance = bot;
            Process(System.Drawing.Color.Yellow, message);
        }
    }

    public class ChatItemInternalMessage : ChatItem
    {
        public ChatItemInternalMessage(Bot bot, string message)
        {
            Id = ChatItemId.InternalMessage;
            Instance = bot;
            Process(System.Drawing.Color.LightSkyBlue, message);
        }
    }

    public class ChatItemJoinedChannel : ChatItem
    {
        /// <summary>
        /// No Instance is set here, unlike the message items above; Channel and Flags are kept as
        /// properties alongside the rendered text.
        /// </summary>
        public ChatItemJoinedChannel(string channel, BattleNetChannelFlags flags)
        {
            Channel = channel;
            Flags = flags;
            Id = ChatItemId.JoinedChannel;
            Process(System.Drawing.Color.DarkGray, "You have joined channel ", System.Drawing.Color.White, Channel,
                System.Drawing.Color.DarkGray, " which has the flags of (", System.Drawing.Color.RoyalBlue,
                ConnectionFunctions.RemoveUnderScore(flags.ToString()), System.Drawing.Color.DarkGray, ").");
        }

        public string Channel { get; set; }
        public BattleNetChannelFlags Flags { get; set; }
    }

    public class ChatItemUserJoin : ChatItem
    {
        public ChatItemUserJoin(Bot bot, UserItem item)
        {
            Id = ChatItemId.UserJoin;
            Item = item;
            Process(bot.ClientColorChat(item), item.User.Name, System.Drawing.Color.SeaGreen,
                " has joined the channel and has the ping of (", System.Drawing.Color.SlateGray,
                item.User.Ping.ToString(), System.Drawing.Color.SeaGreen, ") and has the flags of (",
                System.Drawing.Color.RoyalBlue, ConnectionFunctions.RemoveUnderScore(item.User.Flags.ToString()),
                System.Drawing.Color.SeaGreen, ").");
        }
    }

    public class ChatItemUserWhisper : ChatItem
    {
        public ChatItemUserWhisper(Bot bot, UserItem item, BattleNetChatEventID id, string message)
        {
            // Only WhisperSent counts as sent; every other event id is shown as a received
            // whisper.
            var isSent = id == BattleNetChatEventID.WhisperSent;
            Id = isSent ? ChatItemId.WhisperSent : ChatItemId.WhisperReceived;
            Item = item;
            Message = message;
            if (Id == ChatItemId.WhisperSent)
            {
                // Sent whispers show the raw name, while received ones go through FormatUserName
                // with the profile's realm format. Replace with null removes every literal \rtf
                // from the text.
                Process(System.Drawing.Color.Gray, "TO: " + item.User.Name + " | " + message.Replace(@"\rtf", null));
            }
            else
            {
                var nickname = bot.FormatUserName(item.User.Name, bot.Pro.BotSettings.UserRealmFormat);
                Process(System.Drawing.Color.CadetBlue, "FROM: " + nickname + " | " + message.Replace(@"\rtf", null));
            }
        }
    }

    public class ChatItemBattleNetConnectionEvents : ChatItem
    {
        public ChatItemBattleNetConnectionEvents(Bot bot, BattleNetLoginEventID evt, string info)
        {
            Id = ChatItemId.Information;
            Instance = bot;
            Process(System.Drawing.Color.SteelBlue,
                "(" + bot.ProfileName + ") [BNET] " + ConnectionFunctions.RemoveUnderScore(evt.ToString()) + " " + info);
        }
    }

    public class ChatItemSocketEvents : ChatItem
    {
        public ChatItemSocketEvents(Bot bot, ServiceType service, SocketEvent evt, string message)
        {
            Id = ChatItemId.Information;
            Instance = bot;
            // Green is the starting value, so events not listed in the switch are shown in green
            // as well.
            var clr = System.Drawing.Color.Green;
            switch (evt)
            {
                case SocketEvent.Connected:
                    clr = System.Drawing.Color.Green;
                    break;
                case SocketEvent.Connecting:
                    clr = System.Drawing.Color.Blue;
                    break;
                case SocketEvent.Error:
                case SocketEvent.Disconnected:
                    clr = System.Drawing.Color.Red;
                    break;
            }
            // Produces "(profile) [service] event message", with the event name passed through
            // RemoveUnderScore.
            Process(clr,
                string.Format("({0}) [{1}] {2} {3}", bot.ProfileName, service, ConnectionFunctions.RemoveUnderScore(evt.ToString()),
                    message));
        }
    }

    public class ChatItemBattleNetLogonInformation : ChatItem
    {
        public ChatItemBattleNetLogonInformation(Bot bot, string message)
        {
            Id = ChatItemId.Information;
            Instance = bot;
            Process(System.Drawing.Color.Brown, message);
        }
    }

    public class ChatItemBattleNetNews : ChatItem
    {
        public ChatItemBattleNetNews(Bot bot, System.Drawing.Color color, string news)
        {
            Id = ChatItemId.Information;
            Instance = bot;
            Process(color, news);
        }
    }

    public class ChatDocument : DataDocument<ChatItem>
    {
        private bool _isSelected;

        public Bot Instance { get; set; }
        public RTBControl Control { get; set; }

        /// <summary>
        /// Without a bot the format is "{0} - "; it is passed to BotCore.GetFormat together with
        /// each item's Time.
        /// </summary>
        public string TimeFormat
        {
            get
            {
                return Instance != null ? Instance.Pro.BotSettings.TimeStampFormat : "{0} - ";
            }
        }

        public int LineLimit
        {
            get
            {
                // Falls back to 250 lines when there is no bot; otherwise it uses the profile's
                // LineLimit setting.
                return Instance == null ? 250 : Instance.Pro.BotSettings.LineLimit;
            }
        }

        public bool IsSelected
        {
            get
            {
                // With a bot, the bot's own IsSelected wins and the stored value is ignored, so
                // the setter only matters for documents without a bot.
                return Instance != null ? Instance.IsSelected : _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        public ChatDocument(Bot bot)
        {
            Instance = bot;
            Control = BotCore.Main.Chat;
        }

        public ChatDocument(Bot bot, RTBControl control)
        {
            Instance = bot;
            Control = control;
        }

        /// <summary>
        /// Control stays null here until RegenerateData falls back to the main chat view.
        /// </summary>
        public ChatDocument()
        {
            Instance = null;
            _isSelected = false;
        }

        public override void RegenerateData()
        {
            if (Control == null)
            {
                Control = BotCore.Main.Chat;
            }

            // Trims only once Count is above the limit, then removes LineLimit/4 of the oldest
            // lines: with 250, a list of 251 lines drops to 189. A LineLimit below 4 removes
            // nothing.
            if (Count > LineLimit)
            {
                RemoveRange(0, LineLimit / 4);
            }

            // The trimming above runs even when the GUI is off or the document is hidden; only the
            // drawing is skipped.
            if (Instance != null && !Instance.Pro.BotSettings.GUI) return;
            if (!IsSelected) return;

            Control.RTB.Clear();

            Control.LineLimit = LineLimit;

            // The box is cleared even when the list is empty, so an empty document blanks the
            // view.
            if (Count == 0) return;

            // The first line goes through FirstText, which opens the paragraph and sets the font
            // size, and later lines use PlainTextToRtf; each line already ends in \par.
            var toRTB = RTFLib.FirstText(BotCore.GetFormat(this[0].Time, TimeFormat), this[0].Args);

            for (var i = 1; i != Count; i++)
            {
                toRTB += RTFLib.PlainTextToRtf(BotCore.GetFormat(this[i].Time, TimeFormat), this[i].Args);
            }

            // Wraps the lines in the RTF header and the current color table; the trailing \par}
            // closes the group opened by the header.
            Control.SetRtf(RTFLib.RTFHeader + ColorTable.GetColorTable() + toRTB + @"\par}");
        }

        /// <summary>
        /// Trims, stores, and logs if the item asks for it, then appends only the new line to the
        /// view instead of rebuilding the whole view.
        /// </summary>
        public void Add(ChatItem item)
        {
            if (Count > LineLimit)
            {
                RemoveRange(0, LineLimit/4);
            }

            base.Add(item);

            // Logging needs a bot but does not depend on the GUI setting or on whether the
            // document is shown.
            if (Instance != null && item.ShallLog)
            {
                LogSystem.AddLog(Instance, item.Args);
            }

            if (Instance != null && !Instance.Pro.BotSettings.GUI) return;
            if (IsSelected)
            {
                Control.rtbADD(item.Args);
            }
        }

        /// <summary>
        /// Same as Add, except that it never writes to the log, whatever ShallLog says.
        /// </summary>
        public void AddDirect(ChatItem item)
        {
            if (Count > LineLimit)
            {
                RemoveRange(0, LineLimit/4);
            }

            base.Add(item);

            if (Instance != null && !Instance.Pro.BotSettings.GUI) return;
            if (IsSelected)
            {
                Control.rtbADD(item.Args);
            }
        }

        /// <summary>
        /// Rendering happens as a side effect; callers always get null, never text.
        /// </summary>
        public override string GetData()
        {
            RegenerateData();
            return null;
        }
    }

    public class ChatItem : ItemUpdate
    {
        public ChatItem()
        {
            Time = DateTime.Now;
            ShallLog = true;
        }

        /// <summary>
        /// Time is taken at construction, so it records when the item was built, not when it was
        /// added to a document.
        /// </summary>
        public ChatItem(ChatItemId id, bool shallLog, params object[] args)
        {
            Id = id;
            Time = DateTime.Now;
            Process(args);
            ShallLog = shallLog;
        }

        public ChatItem(ChatItemId id, params object[] args)
        {
            Id = id;
            Time = DateTime.Now;
            Process(args);
            ShallLog = true;
        }

        public DateTime Time { get; set; }
        public string FormattedMessage { get; set; }
        public ChatItemId Id { get; set; }
        public string Message { get; set; }
        public UserItem Item { get; set; }
        public Bot Instance { get; set; }
        public string Format { get; set; }

        /* List of all arguments added */
        public object[] Args { get; set; }

        /// <summary>
        /// Only ChatDocument.Add reads this; AddDirect ignores it.
        /// </summary>
        public bool ShallLog { get; set; }

        /// <summary>
        /// Stores the array as given. Callers pass Color, string, Color, string and so on, and
        /// RTFLib relies on that even-length pattern.
        /// </summary>
        protected void Process(params object[] args)
        {
            Args = args;
        }

        /// <summary>
        /// Takes the bot but has an empty body.
        /// </summary>
        public void Handle(Bot instance)
        {
        }
    }

    public class ChatItemUserShow : ChatItem
    {
        public ChatItemUserShow(Bot bot, UserItem item, BattleNetChatEventID id)
        {
            Id = ChatItemId.UserShow;
            Item = item;
            // Formats the ping with the invariant culture, unlike ChatItemUserJoin, and wraps the
            // flags in braces, which RTFLib escapes before output.
            Process(bot.ClientColorChat(item), item.User.Name, System.Drawing.Color.DarkGray,
                " is in the channel and has the ping of (", System.Drawing.Color.SlateGray, item.User.Ping.ToString(System.Globalization.CultureInfo.InvariantCulture),
                System.Drawing.Color.DarkGray, ") and has the flags of {", System.Drawing.Color.RoyalBlue,
                ConnectionFunctions.RemoveUnderScore(item.User.Flags.ToString()), System.Drawing.Color.DarkGray, "}.");
        }
    }

    public class ChatItemUserLeave : ChatItem
    {
        public ChatItemUserLeave(UserItem item)
        {
            Id = ChatItemId.UserLeave;
            Item = item;
            Process(System.Drawing.Color.Crimson, item.User.Name + " has left the channel.");
        }
    }

    public class ChatItemUserTalk : ChatItem
    {
        /// <summary>
        /// Sent talk reads "&lt;nick&gt; text", while anything else reads "&lt;nick text&gt;" with
        /// yellow angle brackets; for example, Bob saying hi gives "&lt;Bob hi&gt;". The shallLog
        /// argument overrides the true value set by the base constructor.
        /// </summary>
        public ChatItemUserTalk(Bot bot, UserItem item, BattleNetChatEventID id, string message, bool shallLog)
        {
            ShallLog = shallLog;
            Id = id == BattleNetChatEventID.SentTalk ? ChatItemId.SelfTalk : ChatItemId.UserTalk;
            Item = item;
            var nickname = bot.FormatUserName(item.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            if (id == BattleNetChatEventID.SentTalk)
            {
                Process(System.Drawing.Color.DarkGray, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray,
                    "> ", bot.ClientTextColor(item), message.Replace(@"\rtf", null));
            }
            else
            {
                Process(System.Drawing.Color.Yellow, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray, " ",
                    bot.ClientTextColor(item), message.Replace(@"\rtf", null), System.Drawing.Color.Yellow, "> ");
            }
        }

        /// <summary>
        /// Same layout as the constructor above, but ShallLog keeps its default of true.
        /// </summary>
        public ChatItemUserTalk(Bot bot, UserItem item, BattleNetChatEventID id, string message)
        {
            Id = id == BattleNetChatEventID.SentTalk ? ChatItemId.SelfTalk : ChatItemId.UserTalk;
            Item = item;
            var nickname = bot.FormatUserName(item.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            if (id == BattleNetChatEventID.SentTalk)
            {
                Process(System.Drawing.Color.DarkGray, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray,
                    "> ", bot.ClientTextColor(item), message.Replace(@"\rtf", null));
            }
            else
            {
                Process(System.Drawing.Color.Yellow, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray, " ",
                    bot.ClientTextColor(item), message.Replace(@"\rtf", null), System.Drawing.Color.Yellow, "> ");
            }
        }

        /// <summary>
        /// Always self talk regardless of any event; unlike the event-based constructors, it stores
        /// Message.
        /// </summary>
        public ChatItemUserTalk(Bot bot, UserItem item, string message)
        {
            Id = ChatItemId.SelfTalk;
            Item = item;
            Message = message;

            var nickname = bot.FormatUserName(item.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            Process(System.Drawing.Color.DarkGray, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray, "> ",
                bot.ClientTextColor(item), message.Replace(@"\rtf", null));
        }

        /// <summary>
        /// Self talk with a ShallLog value chosen by the caller.
        /// </summary>
        public ChatItemUserTalk(Bot bot, UserItem item, string message, bool shallLog)
        {
            ShallLog = shallLog;
            Id = ChatItemId.SelfTalk;
            Item = item;
            Message = message;

            var nickname = bot.FormatUserName(item.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            Process(System.Drawing.Color.DarkGray, "<", bot.ClientColorChat(item), nickname, System.Drawing.Color.DarkGray, "> ",
                bot.ClientTextColor(item), message.Replace(@"\rtf", null));
        }
    }
}
