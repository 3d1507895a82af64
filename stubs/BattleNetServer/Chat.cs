// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries; no hash is verified.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BattleNetServer
{
    internal sealed class Channel
    {
        public string Name;
        public uint Flags = 0x01; // public
        public List<BncsClient> Users = new List<BncsClient>();
        public BncsClient Heir;
        public HashSet<string> Banned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Accounts, channels and chat commands. Use every member while holding Sync.</summary>
    internal sealed partial class Chat
    {
        private const uint EidShowUser = 0x01, EidJoin = 0x02, EidLeave = 0x03, EidWhisper = 0x04, EidTalk = 0x05,
            EidChannel = 0x07, EidUserFlags = 0x09, EidWhisperSent = 0x0A, EidChannelFull = 0x0D, EidNoChannel = 0x0E,
            EidRestricted = 0x0F, EidInfo = 0x12, EidError = 0x13, EidEmote = 0x17, Operator = 0x02;
        private const string Punctuation = "-_[]'.", NotLoggedOn = "That user is not logged on.";
        private static readonly string[] DefaultChannels = { "Public Chat 1", "Public Chat 2", "Clan Recruitment", "Blizzard Tech Support", "The Void" };
        private static readonly string[] BannedWords = { "fuck", "shit", "admin", "blizzard" };
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "emote", "me" }, { "whisper", "w" }, { "m", "w" }, { "msg", "w" }, { "j", "join" },
            { "resign", "rejoin" }, { "whereis", "whois" }, { "where", "whois" }
        };

        private readonly Server server;
        private readonly Dictionary<string, string> accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>(StringComparer.OrdinalIgnoreCase);
        public readonly object Sync = new object();
        public readonly List<BncsClient> Clients = new List<BncsClient>();

        /// <summary>Handlers that the feature files (partial Chat) register for further BNCS messages.</summary>
        internal readonly Dictionary<byte, Action<BncsClient, PacketReader>> Handlers = new Dictionary<byte, Action<BncsClient, PacketReader>>();

        /// <summary>Raised when a client enters chat, and when it disconnects.</summary>
        internal event Action<BncsClient> LoggedOn, EnteredChat, Disconnected;

        internal void RaiseLoggedOn(BncsClient client) => LoggedOn?.Invoke(client);

        public Chat(Server server)
        {
            this.server = server;
            RegisterSocial();
            RegisterRealm();
            RegisterAccount();
        }

        partial void RegisterSocial();
        partial void RegisterRealm();
        partial void RegisterAccount();

        /// <summary>Registers a handler for a BNCS message that needs the given logon stage (see BncsClient).</summary>
        internal void On(byte id, int stage, Action<BncsClient, PacketReader> handler)
        {
            BncsClient.RequiredStage[id] = stage;
            Handlers[id] = handler;
        }

        public string FindAccount(string name) => accounts.TryGetValue(name, out string account) ? account : null;

        /// <summary>SID_CREATEACCOUNT2 status: 0 created, 1 too short, 2 bad character or too long, 3 banned word,
        /// 4 exists, 6 too few alphanumerics, 7 adjacent punctuation, 8 too much punctuation.</summary>
        public int CreateAccount(string name)
        {
            int punctuation = name.Count(c => Punctuation.IndexOf(c) >= 0);
            int status = name.Any(c => !(c < 128 && char.IsLetterOrDigit(c)) && Punctuation.IndexOf(c) < 0) ? 2
                : name.Length < 2 ? 1
                : name.Length > 15 ? 2
                : BannedWords.Any(word => name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) ? 3
                : accounts.ContainsKey(name) ? 4
                : name.Length - punctuation < 2 ? 6
                : Enumerable.Range(1, name.Length - 1).Any(i => Punctuation.IndexOf(name[i]) >= 0 && Punctuation.IndexOf(name[i - 1]) >= 0) ? 7
                : punctuation > 3 ? 8 : 0;
            if (status == 0)
            {
                // The account exists only in this dictionary, with no password, for as long as
                // this object lives. Battle.net keeps accounts with their passwords.
                accounts[name] = name;
            }
            return status;
        }

        private void EnterChat(BncsClient client, string clientStatstring)
        {
            if (!client.InChat)
            {
                string name = client.AccountName;
                for (int n = 2; Clients.Any(c => c.InChat && Same(c.UniqueName, name)); n++)
                {
                    name = client.AccountName + "#" + n;
                }
                client.UniqueName = name;
                client.InChat = true;
            }
            string code = client.ProductCode;
            string reversed = new string(code.Reverse().ToArray());
            bool diablo2 = code == "D2DV" || code == "D2XP";
            client.Statstring = Util.IsNls(code) ? reversed + " 1R3W 0"
                : diablo2 && clientStatstring.Length > 0 ? reversed + "Stub," + clientStatstring : reversed;
            server.AddLog("BNCS enter chat " + client.UniqueName + " (" + client.Statstring + ")");
        }

        /// <summary>SID_ENTERCHAT, SID_GETCHANNELLIST, SID_JOINCHANNEL, SID_CHATCOMMAND and SID_LEAVECHAT.</summary>
        public void Handle(BncsClient client, byte id, PacketReader r)
        {
            if (Handlers.TryGetValue(id, out Action<BncsClient, PacketReader> handler))
            {
                handler(client, r);
            }
            else if (id == 0x0A)
            {
                r.String(); // the name the client asks for is not used
                EnterChat(client, r.String());
                client.Send(0x0A, new PacketWriter().String(client.UniqueName).String(client.Statstring).String(client.AccountName));
                EnteredChat?.Invoke(client);
            }
            else if (id == 0x0B)
            {
                IEnumerable<string> names = DefaultChannels.Concat(channels.Values.Select(c => c.Name)).Distinct(StringComparer.OrdinalIgnoreCase);
                client.Send(0x0B, names.Aggregate(new PacketWriter(), (w, name) => w.String(name)).String(""));
            }
            else if (id == 0x0C)
            {
                uint flags = r.UInt32();
                string channel = r.String();
                if (channel.Length > 0)
                {
                    Join(client, channel, flags != 0);
                }
            }
            else if (id == 0x0E)
            {
                Command(client, r.String());
            }
            else
            {
                Leave(client);
            }
        }

        public void Join(BncsClient client, string name, bool create)
        {
            channels.TryGetValue(name, out Channel channel);
            string known = DefaultChannels.FirstOrDefault(c => Same(c, name));
            uint refusal = channel == null ? (known == null && !create ? EidNoChannel : 0)
                : channel.Banned.Contains(client.UniqueName) || channel.Banned.Contains(client.AccountName) ? EidRestricted
                : channel != client.Channel && channel.Users.Count >= 40 ? EidChannelFull : 0;
            if (refusal != 0)
            {
                Event(client, refusal, 0, 0, "", channel?.Name ?? name);
                return;
            }
            Leave(client);
            if (!channels.TryGetValue(name, out channel))
            {
                channel = new Channel { Name = known ?? name };
                channels[name] = channel;
            }
            // Whoever enters an empty channel becomes its operator, the default public channels
            // included. On Battle.net the public channels have no operators.
            client.Flags = channel.Users.Count == 0 ? Operator : 0;
            channel.Users.Add(client);
            client.Channel = channel;
            server.AddLog("BNCS join " + client.UniqueName + " " + channel.Name);
            Event(client, EidChannel, channel.Flags, 0, "", channel.Name);
            foreach (BncsClient user in channel.Users.Where(u => u != client))
            {
                Event(client, EidShowUser, user, user.Statstring);
                Event(user, EidJoin, client, client.Statstring);
            }
            Event(client, EidShowUser, client, client.Statstring);
        }

        /// <summary>Leaves the current channel, if any, and hands the operator flag on.</summary>
        public void Leave(BncsClient client)
        {
            Channel channel = client.Channel;
            if (channel == null)
            {
                return;
            }
            channel.Users.Remove(client);
            client.Channel = null;
            bool wasOperator = (client.Flags & Operator) != 0;
            client.Flags = 0;
            channel.Heir = channel.Heir == client ? null : channel.Heir;
            channel.Users.ForEach(other => Event(other, EidLeave, client, ""));
            if (wasOperator && channel.Users.Count > 0)
            {
                BncsClient next = channel.Heir ?? channel.Users[0];
                channel.Heir = null;
                next.Flags |= Operator;
                channel.Users.ForEach(user => Event(user, EidUserFlags, next, ""));
            }
            if (channel.Users.Count == 0 && channel.Banned.Count == 0)
            {
                channels.Remove(channel.Name);
            }
        }

        public void Disconnect(BncsClient client)
        {
            lock (Sync)
            {
                Leave(client);
                Clients.Remove(client); // frees its unique name and its keys
                Disconnected?.Invoke(client);
            }
        }

        public void SendKeepAlive()
        {
            lock (Sync)
            {
                Clients.ToList().ForEach(client => client.Send(0x00, new PacketWriter()));
            }
        }

        private void Command(BncsClient client, string text)
        {
            Channel channel = client.Channel;
            if (!text.StartsWith("/"))
            {
                if (channel != null && text.Length > 0)
                {
                    channel.Users.Where(u => u != client).ToList().ForEach(other => Event(other, EidTalk, client, text));
                }
                return;
            }
            string command = SplitFirst(text.Substring(1), out string rest).ToLowerInvariant();
            command = Aliases.TryGetValue(command, out string alias) ? alias : command;
            string target = SplitFirst(rest, out string message);
            BncsClient user = Clients.FirstOrDefault(c => c.InChat && Same(c.UniqueName, target));
            // Only these commands are known here. Battle.net has more, such as /who, /away and
            // /friends, and here they get the invalid-command error.
            switch (command)
            {
                case "me":
                    if (channel != null && rest.Length > 0)
                    {
                        channel.Users.ForEach(other => Event(other, EidEmote, client, rest));
                    }
                    break;
                case "w":
                    if (user == null)
                    {
                        Error(client, NotLoggedOn);
                    }
                    else if (message.Length > 0)
                    {
                        Event(user, EidWhisper, client, message);
                        Event(client, EidWhisperSent, user, message);
                    }
                    break;
                case "join":
                case "rejoin":
                    string name = command == "join" ? rest : channel?.Name ?? "";
                    if (name.Length > 0)
                    {
                        Join(client, name, true);
                    }
                    break;
                case "whois":
                case "whoami":
                    user = command == "whoami" ? client : user;
                    if (user == null)
                    {
                        Error(client, NotLoggedOn);
                    }
                    else
                    {
                        string who = command == "whoami" ? "You are " + user.UniqueName + ", using " : user.UniqueName + " is using ";
                        Info(client, who + user.ProductName + " in the channel " + (user.Channel?.Name ?? "(none)") + ".");
                    }
                    break;
                case "designate":
                case "kick":
                case "ban":
                case "unban":
                    if (channel == null || (client.Flags & Operator) == 0)
                    {
                        Error(client, "You are not a channel operator.");
                    }
                    else
                    {
                        OperatorCommand(client, command, target, message);
                    }
                    break;
                default:
                    // There is no /help case, so the command this message names gets this same
                    // error, unlike on Battle.net.
                    Error(client, "That is not a valid command. Type /help or /? for more info.");
                    break;
            }
        }

        private void OperatorCommand(BncsClient op, string command, string target, string reason)
        {
            Channel channel = op.Channel;
            BncsClient member = channel.Users.FirstOrDefault(u => Same(u.UniqueName, target));
            string name = member?.UniqueName ?? target;
            string by = " by " + op.UniqueName + (reason.Length > 0 ? " (" + reason + ")" : "") + ".";
            if (command == "unban")
            {
                channel.Banned.Remove(target);
                channel.Users.ForEach(user => Info(user, target + " was unbanned" + by));
            }
            else if (member == null && command != "ban")
            {
                Error(op, "That user is not in the channel.");
            }
            else if (command == "designate")
            {
                channel.Heir = member;
                Info(op, member.UniqueName + " is your new designated heir.");
            }
            else
            {
                if (command == "ban")
                {
                    channel.Banned.Add(name);
                }
                string text = name + (command == "ban" ? " was banned" : " was kicked out of the channel") + by;
                channel.Users.ForEach(user => Info(user, text));
                if (member != null)
                {
                    Join(member, "The Void", true);
                }
            }
        }

        internal void Info(BncsClient to, string text) => Event(to, EidInfo, 0, 0, "", text);
        internal void Error(BncsClient to, string text) => Event(to, EidError, 0, 0, "", text);

        internal void Event(BncsClient to, uint eventId, BncsClient about, string text) =>
            Event(to, eventId, about.Flags, about.Ping, about.UniqueName, text);

        internal void Event(BncsClient to, uint eventId, uint flags, uint ping, string user, string text)
        {
            server.AddLog(string.Format("EID 0x{0:X2} to {1}: {2}{3}", eventId, to.Name, user.Length > 0 ? user + ": " : "", text));
            to.Send(0x0F, new PacketWriter().UInt32(eventId).UInt32(flags).UInt32(ping).UInt32(0)
                .UInt32(0xBAADF00D).UInt32(0xBAADF00D).String(user).String(text));
        }

        private static string SplitFirst(string text, out string rest)
        {
            string[] parts = text.Trim(' ').Split(new[] { ' ' }, 2);
            rest = parts.Length > 1 ? parts[1].Trim(' ') : "";
            return parts[0];
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
