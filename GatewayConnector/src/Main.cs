/*
 * Runs a small TCP server inside the host bot so that older bots can connect to it and use the
 * host's live chat connection as if it were their own server. Connections are kept in Clients
 * under the ASyncServer worker index. The first byte a connection sends fixes its protocol: "1"
 * means binary packets, answered by the Handle_ methods, and "3" means a line-based text login.
 * Chat packets the host receives are relayed to every client, raw for binary clients and as
 * numbered text lines for the rest, while client commands are queued onto the host connection. All
 * outbound bytes go through the two Send overloads, which also feed the debug event and the
 * optional per-client log files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using MBNCSUtil;

namespace GatewayConnector
{
    /// <summary>
    /// The host creates the plugin and calls Initialize, which must run before anything else here
    /// because every method reads Host, Clients or SyncServer. After that, work arrives on three
    /// paths: host chat events, server callbacks for the listening socket, and menu clicks.
    /// </summary>
    public class Main : IPlugin
    {
        #region Plugin

        string IPlugin.Author
        {
            get { return "Example Author"; }
        }

        string IPlugin.Name
        {
            get { return "Gateway Connector"; }
        }

        string IPlugin.Description
        {
            // Shown to the host as the plugin's description; nothing in this class reads it.
            get { return "Version 1.1 - Acts as pass through to older battle.net bots"; }
        }

        string IPlugin.Filename
        {
            get { return "GatewayConnector.dll"; }
        }

        string IPlugin.URL
        {
            get { return "http://downloads.example/asgard3/plugins/GatewayConnector.dll"; }
        }

        public IHost Host { get; set; }
        /// <summary>
        /// Fixed identifier "GatewayConnector", set in Initialize. The menu item names are built
        /// from it, and MenuEventHandler switches on those names, so changing it breaks the menu
        /// unless the case labels change as well.
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Display text for the menu, taken from IPlugin.Name in Initialize.
        /// </summary>
        public string PluginText { get; set; }
        /// <summary>
        /// Port passed to Listen. Initialize sets it to 6112 when the profile holds no stored
        /// value.
        /// </summary>
        public int ServerPort { get; set; }
        /// <summary>
        /// Replaced with a new instance on every stop and start instead of being reused. Unload
        /// sets it to null.
        /// </summary>
        public ASyncServer SyncServer { get; set; }
        /// <summary>
        /// Keyed by the ASyncServer worker index, the same index the server events pass in.
        /// StopServer swaps in a new empty dictionary, and Unload sets it to null.
        /// </summary>
        public Dictionary<int, GatewayClient> Clients { get; set; }
        /// <summary>
        /// When true, every packet in either direction is appended to a per-client file under
        /// LogPath.
        /// </summary>
        public bool PacketLogging { get; set; }
        /// <summary>
        /// When true, receiving the chat logon packet 0x0A starts the server automatically.
        /// </summary>
        public bool AutoListen { get; set; }
        /// <summary>
        /// Ends with a backslash so the client index can be appended directly, e.g. index 2 gives
        /// LogPath + "2.log".
        /// </summary>
        public string LogPath { get; set; }

        public bool FirstTime { get; set; }

        public SettingsForm SettingForm1 { get; set; }
        public GcDebugWindow DebugForm1 { get; set; }
        /// <summary>
        /// Root menu item handed to the host in Initialize; its three children route to
        /// MenuEventHandler.
        /// </summary>
        public ToolStripMenuItem MyMenu = new ToolStripMenuItem();
        /// <summary>
        /// Serializes log file appends. Appends come from the receive callback and from both Send
        /// overloads, which can run on different threads and may open the same file.
        /// </summary>
        public object LockLog = new object();

        /// <summary>
        /// Turns raw bytes into the readable text used by the debug event and by the log files.
        /// </summary>
        public DataFormatter MyDataFormatter { get; set; }

        #region Functions

        public delegate void DelegateHandleDebugData(CommunicationDirection direction, int client, string data);

        /// <summary>
        /// Raised by SendDebugData with already formatted text, once for every packet that enters
        /// or leaves the gateway.
        /// </summary>
        public event DelegateHandleDebugData HandleDebugData;

        /// <summary>
        /// Writes the four values into the host profile under this plugin and then persists the
        /// whole profile, so Initialize can read three of them back through TryGetSetting on the
        /// next load.
        /// </summary>
        public void SaveSettings()
        {
            Host.SaveSetting("FirstTime", FirstTime);
            Host.SaveSetting("PacketLogging", PacketLogging);
            Host.SaveSetting("ServerPort", ServerPort);
            Host.SaveSetting("AutoListen", AutoListen);

            Host.SaveProfile(Host.GetEntireProfile());
        }

        /// <summary>
        /// Looks the key up among the profile's plugin variables under this plugin's display name.
        /// Returns false, with variable left at default(T), when the entry is missing or holds
        /// null. The cast expects the stored object to already be of type T.
        /// </summary>
        public bool TryGetSetting<T>(string key, out T variable)
        {
            // Assigned first because an out parameter must be set on every return path; callers
            // therefore get false or 0 when the lookup fails.
            variable = default(T);

            // The lookup uses IPlugin.Name ("Gateway Connector"), not PluginName, so settings are
            // stored and found under the display name.
            var pluginVariable = Host.GetEntireProfile().PluginVariables.FindVariable(((IPlugin) this).Name, key);
            if (pluginVariable == null)
                return false;

            if (pluginVariable.Variable == null)
                return false;

            variable = (T) pluginVariable.Variable;
            return true;
        }

        /// <summary>
        /// The bytes are formatted only when a handler is attached, so nothing is formatted with no
        /// listener. Any exception thrown by a handler is caught here and goes no further, which
        /// keeps a failing listener from interrupting the send or receive that called this.
        /// </summary>
        public void SendDebugData(CommunicationDirection direction, int client, byte[] data)
        {
            try
            {
                if ((HandleDebugData != null))
                {
                    HandleDebugData(direction, client, MyDataFormatter.Format(data));
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Text overload used by the line-based Send: the string goes to listeners unformatted,
        /// including its trailing newline.
        /// </summary>
        public void SendDebugData(CommunicationDirection direction, int client, string data)
        {
            try
            {
                if ((HandleDebugData != null))
                {
                    HandleDebugData(direction, client, data);
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Order matters here. Host is set first because TryGetSetting reads the profile through
        /// it. Missing settings default to logging off, port 6112 and no auto-listen. Clients and
        /// SyncServer are created before the host events are hooked, because the chat handler walks
        /// Clients on every received packet.
        /// </summary>
        void IPlugin.Initialize(IHost host)
        {
            Host = host;
            MyDataFormatter = new DataFormatter();

            // PluginText is for display only; PluginName is the fixed prefix that the menu case
            // labels depend on.
            PluginText = ((IPlugin) this).Name;
            PluginName = "GatewayConnector";
            bool packetLogging;
            bool packetLoggingSet = TryGetSetting<bool>("PacketLogging", out packetLogging);
            // An unset value and a stored false both leave logging off.
            PacketLogging = (packetLoggingSet && packetLogging);

            int serverPort;
            bool serverPortSet = TryGetSetting<int>("ServerPort", out serverPort);
            // 6112 is used whenever no port has been stored.
            ServerPort = serverPortSet ? serverPort : 6112;

            bool autoListen;
            bool autoListenSet = TryGetSetting<bool>("AutoListen", out autoListen);
            // As with logging, auto-listen is on only when it was explicitly stored as true.
            AutoListen = (autoListenSet && autoListen);

            Host.AddChat(Color.Gold, string.Format("Settings: PacketLogging={0}, ServerPort={1}, AutoListen={2}", PacketLogging, ServerPort, AutoListen));

            // Both are created empty here so the handlers hooked below never meet null; the server
            // itself does not listen until StartServer runs.
            Clients = new Dictionary<int, GatewayClient>();
            SyncServer = new ASyncServer();


            // The profile file name is part of the folder, so each profile logs separately, e.g.
            // one folder per profile under Logs\Plugins\GatewayConnection.
            LogPath = ConnectionFunctions.FormatDirectory("Logs\\Plugins\\GatewayConnection\\" + Host.GetProfileFilename() + "\\");

            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);

            // From here on, the host's chat packets flow into OnClientOnHandleSocketDataV2 and its
            // socket state changes flow into Client_HandleSocketEvent.
            Host.Client.HandleSocketDataV2 += OnClientOnHandleSocketDataV2;
            Host.Client.HandleSocketEvent += Client_HandleSocketEvent;

            MyMenu.Name = PluginName;
            MyMenu.Text = PluginText;
            // These names resolve to "GatewayConnector_Settings", "GatewayConnector_Debug" and
            // "GatewayConnector_Unload", the exact labels MenuEventHandler matches.
            MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu((PluginName + "_Settings"), (PluginText + " Settings"), MenuEventHandler));
            MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu((PluginName + "_Debug"), (PluginText + " Debug Window"), MenuEventHandler));
            MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu(PluginName + "_Unload", ("Unload " + PluginText + " Plugin"), MenuEventHandler));

            Host.SetPluginMenu(MyMenu);

            Host.AddChat(Color.Gold, "Plugin has been loaded.");
        }

        /// <summary>
        /// Tears the gateway down whenever the host's chat connection drops or fails, so downstream
        /// bots are not left attached to a dead session. Events from other service types are
        /// ignored.
        /// </summary>
        private void Client_HandleSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message)
        {
            if (sck == ServiceType.BNET) //chat socket
            {
                if (sckEvent == SocketEvent.Disconnected || sckEvent == SocketEvent.Error)
                {
                    StopServer();
                }
            }
        }

        /// <summary>
        /// Shuts down every connected worker socket, stops the listener and leaves a fresh,
        /// unhooked ASyncServer in place. Because of that, later Send calls and StartServer find a
        /// non-null instance.
        /// </summary>
        public void StopServer()
        {
            // The dictionary is replaced rather than cleared, so a loop already running over the
            // old instance on another thread keeps its own copy and is not modified
            // mid-enumeration.
            Clients = new Dictionary<int, GatewayClient>();

            try
            {
                SyncServer.Event_ClientConnected -= OnSyncServerOnEvent_ClientConnected;
                SyncServer.Event_ClientDisconnected -= OnSyncServerOnEvent_ClientDisconnected;
                SyncServer.Event_DataReceived -= OnSyncServerOnEvent_DataReceived;
                SyncServer.Event_TimerElapsed -= OnSyncServerOnEvent_TimerElapsed;
            }
            catch (Exception)
            {
            }

            if (SyncServer != null)
            {
                // The stop is announced only when there is a server instance to stop.
                Host.AddChat(Color.Red, string.Format("Stopping Gateway Connector Server on Port {0}", ServerPort));
                if (SyncServer.WorkerSockets != null)
                {
                    // A client that has just gone has no connection left to shut down. The server's
                    // receive thread removes gone clients meanwhile, so a copy is walked, which
                    // leaves an empty slot for one removed while it was made.
                    foreach (var wsck in SyncServer.WorkerSockets.Values.ToArray().Where(w => w != null && w.socket.Connected))
                        wsck.socket.Shutdown(SocketShutdown.Both);
                }
                // Runs after the sockets are shut down, so connected clients see their connection
                // close before the listener goes away.
                SyncServer.StopServer();
            }

            // The old handlers were detached above, so this new instance raises events to nobody
            // until StartServer hooks it up.
            SyncServer = new ASyncServer();
        }

        /// <summary>
        /// Calling StopServer first means a second start, for example on a repeated chat logon,
        /// drops existing clients and rebinds rather than adding a second listener. The four
        /// handlers are attached to the new instance before Listen, so no event can fire without a
        /// handler.
        /// </summary>
        public void StartServer()
        {
            StopServer();
            SyncServer = new ASyncServer();
            SyncServer.Event_ClientConnected += OnSyncServerOnEvent_ClientConnected;
            SyncServer.Event_ClientDisconnected += OnSyncServerOnEvent_ClientDisconnected;
            SyncServer.Event_DataReceived += OnSyncServerOnEvent_DataReceived;
            SyncServer.Event_TimerElapsed += OnSyncServerOnEvent_TimerElapsed;
            // The second argument is passed straight to ASyncServer.Listen.
            SyncServer.Listen(ServerPort, 3);
            Host.AddChat(Color.Red, string.Format("Gateway Connector Server Started on Port {0}", ServerPort));
        }

        /// <summary>
        /// Keep-alive tick from the server: binary clients get an empty 0x00 packet and text
        /// clients get a "2000 NULL" line. Clients whose protocol is not yet known, or is anything
        /// else, get nothing.
        /// </summary>
        private void OnSyncServerOnEvent_TimerElapsed()
        {
            foreach (var client in Clients)
            {
                if (client.Value.Protocol == "1")
                {
                    // binary 
                    if (client.Value.ClientSocket != null)
                    {
                        // A packet built with id 0x00 and no payload, so only its header goes out.
                        var pqt = new BncsPacket(0x00);
                        Send(client.Value, pqt.GetData());
                    }
                }
                else if (client.Value.Protocol == "3")
                {
                    if (client.Value.ClientSocket != null)
                    {
                        Send(client.Value, "2000 NULL");
                    }
                }
            }
        }

        /// <summary>
        /// Drops the client from Clients; an index that was never registered, or was already
        /// removed, is ignored apart from the chat notice.
        /// </summary>
        private void OnSyncServerOnEvent_ClientDisconnected(int index)
        {
            Host.AddChat(Color.Red, string.Format("Gateway Connector Client: {0} Disconnected.", index));

            if (Clients.ContainsKey(index))
                Clients.Remove(index);
        }

        /// <summary>
        /// Called once for each buffer read from a client. The data is first logged. The client is
        /// then registered if ConnectionClientConnected has not done so yet. On a client's first
        /// buffer the protocol is fixed; on every later buffer the data is handled by that
        /// protocol. The code handles one buffer as one packet or one line.
        /// </summary>
        private void OnSyncServerOnEvent_DataReceived(Socket sck, int index, byte[] data, IpData ip)
        {
            SendDebugData(CommunicationDirection.ClientToGateway, index, data);

            if (PacketLogging)
            {
                lock (LockLog)
                {
                    // Appends to one file per client index, e.g. client 4 writes to LogPath +
                    // "4.log"; the lock keeps the two directions from interleaving inside the same
                    // file.
                    using (var sw = new StreamWriter((String.Format("{0}{1}.log", LogPath, index)), true))
                    {
                        sw.WriteLine(string.Format("{0} - {1} : Client -> Gateway {2}",
                            DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), index));
                        sw.WriteLine(MyDataFormatter.Format(data));
                    }
                }
            }

            // The accept and the first data of a client come on two threads; one adds it.
            lock (Clients)
            if (!Clients.ContainsKey(index))
            {
                var client = new GatewayClient(index);
                


                // After a stop or unload there is nothing to attach the client to, so the buffer
                // is discarded.
                if (SyncServer == null)  return;

                // The client is registered only while the server still holds a worker socket for
                // this index; otherwise the buffer is dropped without a reply.
                if (SyncServer.WorkerSockets.ContainsKey(index))
                {
                    client.ClientSocket = SyncServer.WorkerSockets[index].socket;
                    Clients.Add(index, client);
                }
                else
                    return;
            }

            // A client registered by either path is handled here; on a first buffer this block
            // only records the protocol.
            if (Clients.ContainsKey(index))
            {
                var instance = Clients[index];

                // The first byte selects the protocol as its decimal text, so byte 0x01 gives "1"
                // and 0x03 gives "3". Any other value matches no case below and is skipped by the
                // keep-alive timer. The chat relay, however, treats every protocol other than "1"
                // as text.
                if (String.IsNullOrEmpty(instance.Protocol))
                {
                    instance.Protocol = data[0].ToString();
                    // Protocol "3" is the text login; the prompt starts the username then password
                    // sequence handled below.
                    if (instance.Protocol == "3")
                    {
                        //send message
                        Send(instance, Encoding.ASCII.GetBytes("Enter your login name and password." + Environment.NewLine));
                    }
                }
                else
                {
                    switch (instance.Protocol)
                    {
                        case "1":
                        {
                            // Anything shorter than the four-byte header is ignored.
                            if (data.Length < 4) return;

                            // Reads the four-byte header: one leading byte, the packet id, and two
                            // more bytes that are skipped. The handler then reads the body from
                            // the same reader.
                            var dr = new DataReader(data);

                            dr.ReadByte();
                            var packetId = dr.ReadByte();
                            dr.ReadByte();
                            dr.ReadByte();
                            // Ids with no case here get no reply at all.
                            switch (packetId)
                            {
                                case 0x05: //- SID_STARTVERSIONING
                                    Handle_0x05(sck, index, dr, ip, instance);
                                    break;
                                case 0x06: //- SID_NULL (tongzhi.dll) (OLS) 
                                    Handle_0x06(sck, index, dr, ip, instance);
                                    break;
                                case 0x07: //- SID_STOPADV (not sent in 1.03 or earlier) (OLS) 
                                    Handle_0x07(sck, index, dr, ip, instance);
                                    break;
                                case 0x15: //- SID_CHECKAD
                                    Handle_0x15(sck, index, dr, ip, instance);
                                    break;
                                case 0x0A: //- PID_ENTERCHAT
                                    Handle_0x0A(sck, index, dr, ip, instance);
                                    break;
                                case 0x0B: //- SID_GETCHANNELLIST 
                                    Handle_0x0B(sck, index, dr, ip, instance);
                                    break;
                                case 0x0C: //- SID_JOINCHANNEL 
                                    Handle_0x0C(sck, index, dr, ip, instance);
                                    break;
                                case 0x0E: //- SID_CHATCOMMAND 
                                    Handle_0x0E(sck, index, dr, ip, instance);
                                    break;
                                case 0x1E: //- SID_MESSAGEBOX 
                                    Handle_0x1e(sck, index, dr, ip, instance);
                                    break;
                                case 0x29: // X295
                                    Handle_0x29(sck, index, dr, ip, instance);
                                    break;
                                case 0x2d: //- SID_QUERYIPADDRESS 
                                    Handle_0x2d(sck, index, dr, ip, instance);
                                    break;
                                case 0x30: //- SID_REQUIREDWORK (BW Only)
                                    Handle_0x30(sck, index, dr, ip, instance);
                                    break;
                                case 0x33: //- SID_AUTH_INFO 
                                    Handle_0x33(sck, index, dr, ip, instance);
                                    break;
                                case 0x36: //- SID_CDKEY
                                    Handle_0x36(sck, index, dr, ip, instance);
                                    break;
                                case 0x3a: //- SID_CDKEY2 
                                    Handle_0x3a(sck, index, dr, ip, instance);
                                    break;
                                case 0x50: //- SID_STARTADVEX3 
                                    Handle_0x50(sck, index, dr, ip, instance);
                                    break;
                                case 0x51: //- SID_GETREVISIONCHECKSUM
                                    Handle_0x51(sck, index, dr, ip, instance);
                                    break;
                                case 0x53: //- SID_AUTH_ACCOUNTLOGON 
                                    Handle_0x53(sck, index, dr, ip, instance);
                                    break;
                                case 0x54://- SID_AUTH_ACCOUNTLOGONPROOF 
                                    Handle_0x54(sck, index, dr, ip, instance);
                                    break;
                            }
                            break;
                        }
                        case "3":
                        {
                            var text = string.Empty;
                            // A lone byte, such as a bare key press, resets all three login flags
                            // and re-prompts. This also logs out a client that had already logged
                            // in.
                            if (data.Length == 1)
                            {
                                Send(instance, Encoding.ASCII.GetBytes("Enter your login name and password." + Environment.NewLine));
                                instance.TelnetLoginStatus = false;
                                instance.TelnetPasswordStatus = false;
                                instance.TelnetUsernameStatus = false;
                                return;
                            }

                            // Strips the control bytes and the line end. A leading 0x03 0x04 drops
                            // two bytes at the front. A leading 0x04 or 0x0A drops one. Every form
                            // also drops the last byte. For example, the bytes 0x04 'h' 'i' '\n'
                            // give "hi", and "hi\n" alone also gives "hi".
                            if (data[0] == 0x03 && data[1] == 0x04)
                                text = Encoding.ASCII.GetString(data, 2, data.Length - 3);
                            else if (data[0] == 0x04)
                                text = Encoding.ASCII.GetString(data, 1, data.Length - 2);
                            else if (data[0] == 0x0A)
                                text = Encoding.ASCII.GetString(data, 1, data.Length - 2);
                            else
                                text = Encoding.ASCII.GetString(data, 0, data.Length - 1);

                            // Until login, the first line is taken as the username and the next as
                            // the password. After login, each line is queued to the host's chat as
                            // a message, except keep-alive echoes that start with "2000 NULL".
                            if (!instance.TelnetLoginStatus)
                            {
                                if (!instance.TelnetUsernameStatus && data.Length > 1)
                                {
                                    instance.Username = text.Trim();
                                    // The typed name is kept only for this instant: it is replaced
                                    // by the host's unique name, or by the configured username
                                    // when there is none, so the client always reports the bot's
                                    // own account.
                                    instance.Username = !String.IsNullOrEmpty(Host.Client.UniqueUserName)
                                        ? Host.Client.UniqueUserName
                                        : Host.Client.Settings.username;
                                    instance.TelnetUsernameStatus = true;
                                    Send(instance, Encoding.ASCII.GetBytes("Username: " + instance.Username));
                                }
                                else if (data.Length > 1)
                                {
                                    // A wrong password sends "Login incorrect." and clears the
                                    // username step, so the next line starts over as a username.
                                    Send(instance, Encoding.ASCII.GetBytes("Password:"));
                                    // The password is the bot's account's, as the name is.
                                    if (!String.Equals(text, Host.Client.Settings.password, StringComparison.OrdinalIgnoreCase))
                                    {
                                        Send(instance, "Login incorrect.");
                                        instance.TelnetUsernameStatus = false;
                                        return;
                                    }
                                    // Both flags are set together, so TelnetLoginStatus alone
                                    // decides which branch later lines take.
                                    instance.TelnetPasswordStatus = true;
                                    instance.TelnetLoginStatus = true;

                                    var user =
                                        Host.Client.UserList.UsersInChannel.Find(
                                            x => x.User.Name == Host.Client.UniqueUserName);

                                    // The client's own remote address, printed with MapToIPv4 so
                                    // an IPv4-mapped IPv6 endpoint shows in dotted IPv4 form.
                                    var gatewayep =
                                        (IPEndPoint)SyncServer.WorkerSockets[instance.ClientIndex].socket.RemoteEndPoint;

                                    Send(instance, string.Format("Connection from [{0}]", gatewayep.Address.MapToIPv4()));
                                    // The welcome burst matches the line formats the chat relay
                                    // sends later: name, channel, info, then one USER line per
                                    // current channel member.
                                    Send(instance, "2010 NAME " + Host.Client.UniqueUserName);
                                    Send(instance, "1007 CHANNEL \"" + Host.Client.CurrentChannel + "\"");
                                    Send(instance, "1018 INFO \"Welcome to the Asgard3 Gateway Connector!\"");

                                    foreach (var userItem in Host.Client.UserList.UsersInChannel)
                                    {
                                        // Flags are printed as four hex digits (flags 0x10 become
                                        // "0010"), and the client code is upper-cased.
                                        Send(instance,
                                            string.Format("1001 USER {0} {1:X4} [{2}] {3}", userItem.User.UnformattedName,
                                                (uint) userItem.User.Flags, userItem.User.Client.ToString().ToUpper(),
                                                userItem.User.Ping));
                                    }

                                }
                            }
                            else
                            {
                                // when command with data
                                if (!text.StartsWith("2000 NULL"))
                                    Host.Client.EnqueueMessage(text);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by the text relay to turn the first four characters of a join event's text into the
        /// client code shown in brackets, e.g. "ABCD" becomes "DCBA".
        /// </summary>
        public string ReverseText(string text)
        {
            return StrReverse(text);
        }

        /// <summary>
        /// Null and "" both give "". A string made only of plain characters is reversed char by
        /// char, e.g. "abc" gives "cba". At the first combining mark or surrogate, the work is
        /// handed to InternalStrReverse with that index, so multi-char text elements are not split
        /// apart.
        /// </summary>
        public string StrReverse(string expression)
        {
            string result;
            if (expression == null)
            {
                result = "";
            }
            else
            {
                int length = expression.Length;
                if (length == 0)
                {
                    result = "";
                }
                else
                {
                    int lastIndex = length - 1;
                    for (int i = 0; i <= lastIndex; i++)
                    {
                        UnicodeCategory unicodeCategory = char.GetUnicodeCategory(expression[i]);
                        if (unicodeCategory == UnicodeCategory.NonSpacingMark ||
                            unicodeCategory == UnicodeCategory.SpacingCombiningMark ||
                            unicodeCategory == UnicodeCategory.EnclosingMark ||
                            unicodeCategory == UnicodeCategory.Surrogate)
                        {
                            // i is the first position that needs element-aware handling; every
                            // char before it is plain and can be moved one by one.
                            result = this.InternalStrReverse(expression, i, length);
                            return result;
                        }
                    }

                    char[] chars = expression.ToCharArray();
                    Array.Reverse(chars);
                    result = new string(chars);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills a result of the same length from its end backwards. The plain chars before
        /// srcIndex are copied one at a time. Each text element from srcIndex on is then copied as
        /// a block, keeping its chars in their original order. Example: "a" followed by one
        /// surrogate pair has srcIndex 1. The 'a' lands at index 2, and the pair is written to
        /// indexes 1 and 0 with the high surrogate still first, so the pair comes before "a".
        /// </summary>
        private string InternalStrReverse(string expression, int srcIndex, int length)
        {
            var reversed = new StringBuilder(length);
            // Setting Length gives the builder real slots, so the indexer can write positions from
            // the end before the earlier ones exist.
            reversed.Length = length;
            var textElementEnumerator = StringInfo.GetTextElementEnumerator(expression, srcIndex);
            string result;
            if (!textElementEnumerator.MoveNext())
            {
                result = "";
            }
            else
            {
                int leadIndex = 0;
                int destIndex = length - 1;
                while (destIndex >= 0 && leadIndex < srcIndex)
                {
                    reversed[destIndex] = expression[leadIndex];
                    destIndex--;
                    leadIndex++;
                }
                int elementIndex = textElementEnumerator.ElementIndex;
                while (destIndex >= 0)
                {
                    srcIndex = elementIndex;
                    // The element's end is the next element's start, or the string length after
                    // the last element. The inner loop walks that element backwards while
                    // destIndex also moves backwards, so the element's char order is kept.
                    elementIndex = (textElementEnumerator.MoveNext() ? textElementEnumerator.ElementIndex : length);
                    int elementCharIndex = elementIndex - 1;
                    while (destIndex >= 0 && elementCharIndex >= srcIndex)
                    {
                        reversed[destIndex] = expression[elementCharIndex];
                        destIndex--;
                        elementCharIndex--;
                    }
                }
                result = reversed.ToString();
            }
            return result;
        }

        /// <summary>
        /// Taps every chat packet the host sends or receives. Only received packets on the chat
        /// socket matter here. A received logon reply 0x0A starts the server when AutoListen is on,
        /// which restarts it and drops connected clients on a second logon. Received 0x00, 0x25 and
        /// 0x0F packets are relayed to every client: binary clients get the bytes as received, and
        /// all other clients get text lines.
        /// </summary>
        private void OnClientOnHandleSocketDataV2(byte packetid, ServiceType socket, string username, byte[] data, Color col, SocketAction action)
        {
            if (socket == ServiceType.BNET) // chatsocket
            {
                // logon
                if (packetid == 0x0A && action == SocketAction.Receiving)
                {
                    if (AutoListen)
                    {
                        StartServer();
                        Host.SaveProfile(Host.GetEntireProfile());
                    }
                }

                if (action == SocketAction.Receiving)
                {
                    foreach (var client in Clients)
                    {
                        if (client.Value.Protocol == "1")
                        {
                            // binary 
                            if (client.Value.ClientSocket != null)
                            {
                                // Only these three ids are relayed to binary clients; everything
                                // else the host receives stays with the host.
                                switch (packetid)
                                {
                                    case 0x0F:
                                    case 0x25:
                                    case 0x00:
                                        Send(client.Value, data);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            switch (packetid)
                            {
                                case 0x00:
                                {
                                    // Both 0x00 and 0x25 become the same keep-alive line for text
                                    // clients, with a trailing space.
                                    Send(client.Value, "2000 NULL ");
                                    break;
                                }
                                case 0x25:
                                {
                                    Send(client.Value, "2000 NULL ");
                                    break;
                                }
                                case 0x0F:
                                {
                                    // Skips the same four header bytes as the receive path, then
                                    // reads the six fixed dwords in order so that the username and
                                    // text strings after them line up.
                                    var dr = new DataReader(data);
                                    dr.ReadByte();
                                    dr.ReadByte();
                                    dr.ReadUInt16();
                                    uint eventId = dr.ReadUInt32();
                                    uint flags = dr.ReadUInt32();
                                    uint ping = dr.ReadUInt32();
                                    uint stoned = dr.ReadUInt32();
                                    uint neededxp = dr.ReadUInt32();
                                    uint clan = dr.ReadUInt32();
                                    var eventUsername = dr.ReadCString();
                                    var text = dr.ReadCString();
                                    // Most events map to 1000 plus the event id, e.g. 0x17 (23)
                                    // becomes "1023 EMOTE" and 0x12 (18) becomes "1018 INFO". The
                                    // channel errors 0x0d to 0x0f all become "1019 Error" with
                                    // fixed text. Ids not listed send nothing.
                                    switch (eventId)
                                    {
                                        case 0x01:
                                            // The bracketed client code comes from the first four
                                            // characters of the event text, reversed; 0x02 uses
                                            // the same layout under code 1002.
                                            Send(client.Value, string.Format("1001 USER {0} {1:X4} [{2}] {3}", eventUsername, flags,
                                                this.ReverseText(text.Substring(0, 4)), ping));
                                            break;
                                        case 0x02:
                                            Send(client.Value, string.Format("1002 USER {0} {1:X4} [{2}] {3}", eventUsername, flags,
                                                this.ReverseText(text.Substring(0, 4)), ping));
                                            break;
                                        case 0x03:
                                            Send(client.Value, "1003 LEAVE " + eventUsername);
                                            break;
                                        case 0x04:
                                            Send(client.Value,
                                                string.Format("1004 WHISPER {0} {1:X4} \"{2}\"", eventUsername, flags, text));
                                            break;
                                        case 0x05:
                                            Send(client.Value,
                                                string.Format("1005 TALK {0} {1:X4} \"{2}\"", eventUsername, flags, text));
                                            break;
                                        case 0x06:
                                            Send(client.Value, "1006 BROADCAST \"[" + text + "]\"");
                                            break;
                                        case 0x07:
                                            Send(client.Value, "1007 CHANNEL \"" + text + "\"");
                                            break;
                                        case 0x09:
                                            Send(client.Value, string.Format("1009 USER {0} {1:X4}", eventUsername, flags));
                                            break;
                                        case 0x0a:
                                            Send(client.Value,
                                                string.Format("1010 WHISPER {0} {1:X4} \"{2}\"", eventUsername, flags, text));
                                            break;
                                        case 0x0d:
                                            Send(client.Value, "1019 Error \"Channel is full!\"");
                                            break;
                                        case 0x0e:
                                            Send(client.Value, "1019 Error \"Channel doesn't exist!\"");
                                            break;
                                        case 0x0f:
                                            Send(client.Value, "1019 Error \"Channel Restricted!\"");
                                            break;
                                        case 0x12:
                                            Send(client.Value, "1018 INFO \"" + text + "\"");
                                            break;
                                        case 0x13:
                                            Send(client.Value, "1019 Error \"" + text + "\"");
                                            break;
                                        case 0x17:
                                            Send(client.Value,
                                                string.Format("1023 EMOTE {0} {1:X4} \"{2}\"", eventUsername, flags, text));
                                            break;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the new connection with its worker socket. The lock on Clients is shared with
        /// the receive handler, and whichever of the two runs first adds the entry while the other
        /// sees it already present.
        /// </summary>
        private void OnSyncServerOnEvent_ClientConnected(int index)
        {
            Host.AddChat(Color.Red, string.Format("Gateway Connector Client: {0} Connected.", index));

            lock (Clients)
            if (!Clients.ContainsKey(index))
            {
                var client = new GatewayClient(index);
                client.ClientSocket = SyncServer.WorkerSockets[index].socket;
                Clients.Add(index, client);
            }
        }
        #endregion

        #region Packets

        /// <summary>
        /// Each Handle_ method answers one client packet with a reply built here rather than taken
        /// from a real server; this one sends a 0x05 packet of four zero dwords.
        /// </summary>
        private void Handle_0x05(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_STARTVERSIONING
        {
            BncsPacket packet = new BncsPacket(0x05);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertInt32(0);

            Send(client, packet.GetData());
        }

        private void Handle_0x06(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_NULL (tongzhi.dll) (OLS)
        {
            // Replies with two zero dwords followed by the same two fixed strings that Handle_0x50
            // sends.
            BncsPacket packet = new BncsPacket(0x06);




            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertCString("IX86ver0.mpq");
            packet.InsertCString("A=119495524 B=1533285173 C=322242335 4 A=A+S B=B^C C=C^A A=A-B");

            Send(client, packet.GetData());
        }

        private void Handle_0x07(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_STOPADV (not sent in 1.03 or earlier) (OLS) 
        {
            // Replies with the dword 2 and an empty string.
            var packet = new BncsPacket(0x7);
            packet.InsertInt32(2);
            packet.InsertCString("");
            Send(client, packet.GetData());
        }

        private void Handle_0x0A(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- PID_ENTERCHAT
        {
            // Replies only while the host is connected and has a unique name; otherwise the client
            // gets no answer.
            if (Host.Client.IsConnected && !String.IsNullOrEmpty(Host.Client.UniqueUserName))
            {
                var user = Host.Client.UserList.UsersInChannel.Find(x => x.User.Name == Host.Client.UniqueUserName);

                var packet = new BncsPacket(0x0a);
                packet.InsertCString(Host.Client.UniqueUserName);
                // The middle string, built from the host's own raw user data, is present only when
                // the bot is found in the channel list with non-empty data. The reply therefore
                // carries either two or three strings.
                if (user != null)
                {
                    if (user.User.RawData.Length > 0)
                        packet.InsertCString(ConnectionFunctions.ByteArrayToString(user.User.RawData));
                }



                packet.InsertCString(Host.Client.UniqueUserName);
                Send(client, packet.GetData());
            }
        }

        private void Handle_0x0B(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_GETCHANNELLIST (OLS) 
        {
            // Always lists a single fixed channel name.
            var packet = new BncsPacket(0x0b);

            packet.InsertCString("Town Hall");
            Send(client, packet.GetData());
        }

        private void Handle_0x0C(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_JOINCHANNEL (BW Only)
        {
            // The join flags are read even when the request is then ignored, which moves the
            // reader to the channel name.
            var joinType = reader.ReadInt32();
            // Needs a logged-on client; LoggedOn is set only by Handle_0x29, Handle_0x3a or
            // Handle_0x54.
            if (Host.Client.IsConnected && client.LoggedOn)
            {
                var channel = reader.ReadCString();
                if (!String.IsNullOrEmpty(Host.Client.CurrentChannel))
                {
                    // Compared after lower-casing and trimming, so " Lobby" and "lobby" count as
                    // the same channel. A different channel queues a /join on the host, and the
                    // client then learns about the join from the relayed 0x0F chat events rather
                    // than from a reply here.
                    if (channel.ToLower().Trim() != Host.Client.CurrentChannel.ToLower().Trim())
                    {
                        Host.Client.EnqueueMessage("/join " + channel);
                    }
                    else
                    {
                        var user =
                            Host.Client.UserList.UsersInChannel.Find(
                                x => x.User.Name == Host.Client.UniqueUserName);

                        // For the channel the host is already in, a channel event (0x07) carrying
                        // the bot's ping is built locally, followed below by one join event (0x01)
                        // for every member, since no fresh events will arrive from the host.
                        var packet = new BncsPacket(0x0f);
                        packet.InsertUInt32(0x07);
                        packet.InsertUInt32(0x00);

                        if (user != null)
                            packet.InsertUInt32((uint) user.User.Ping);
                        else
                            packet.InsertUInt32(0);

                        packet.InsertUInt32(0);
                        packet.InsertUInt32(0);
                        packet.InsertUInt32(0);
                        packet.InsertCString(Host.Client.UniqueUserName);
                        packet.InsertCString(channel);

                        Send(client, packet.GetData());

                        foreach (var userItem in Host.Client.UserList.UsersInChannel)
                        {
                            var packet2 = new BncsPacket(0x0f);
                            packet2.InsertUInt32(0x01);
                            packet2.InsertUInt32((uint) userItem.User.Flags);
                            packet2.InsertUInt32((uint) userItem.User.Ping);
                            packet2.InsertUInt32(0);
                            packet2.InsertUInt32(0);
                            packet2.InsertUInt32(0);
                            packet2.InsertCString(userItem.User.Name);
                            // The client code is reversed, matching the order the relayed events
                            // carry it in.
                            packet2.InsertCString(ConnectionFunctions.ReverseString(userItem.User.Client));
                            Send(client, packet2.GetData());
                        }

                    }
                }
            }
        }

        private void Handle_0x0E(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_CHATCOMMAND (BW Only)
        {
            // Commands from clients that are not logged on, or that arrive while the host is
            // disconnected, are dropped.
            if (Host.Client.IsConnected && client.LoggedOn)
            {
                string command = reader.ReadCString();
                Host.Client.EnqueueMessage(command);
            }
        }

        private void Handle_0x15(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_CHECKAD
        {
            // Replies with fixed values and two fixed strings; the request body is not read.
            var packet = new BncsPacket(0x15);

            packet.InsertInt32(1);
            packet.InsertUInt32(1);
            packet.InsertUInt64(0);
            packet.InsertCString("exampleauthor");
            packet.InsertCString("https://www.exampleauthor.example");

            Send(client, packet.GetData());
        }

        private void Handle_0x1e(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_MESSAGEBOX 
        {
            // Sends two packets in this order: a 0x1d packet of two zero dwords, then a 0x36
            // packet with status 1 and an empty string.
            var packet = new BncsPacket(0x1d);
            packet.InsertInt32(0);
            packet.InsertInt32(0);

            Send(client, packet.GetData());

            var packet2 = new BncsPacket(0x36);
            packet2.InsertInt32(1);
            packet2.InsertCString("");

            Send(client, packet2.GetData());
        }

        private void Handle_0x2d(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_QUERYIPADDRESS (OLS)
        {
            // Replies with two zero dwords and a fixed file name.
            var packet = new BncsPacket(0x2d);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertCString("icons.bni");

            Send(client, packet.GetData());
        }

        private void Handle_0x25(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_DISPLAYAD (BW Only)
        {
            //reply 25 with the same data

            var packet = new BncsPacket(0x25);
            // Echoes the first dword of the request back unchanged.
            packet.InsertInt32(reader.ReadInt32());

            Send(client, packet.GetData());
        }

        private void Handle_0x29(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_SETEMAIL (Was 0x3a <0x30 pre S54 (Then moved 3.54+)>)
        {
            // X29 and X3A record which of the two old logon packets this client used; each handler
            // clears the other flag.
            client.X29 = true;
            client.X3A = false;

            var clientToken = reader.ReadInt32();
            var serverToken = reader.ReadInt32();
            var passwordHash = reader.ReadByteArray(20);
            // The name the client sent is replaced straight away by the host's unique name or
            // configured username; the hash check below does not use the name at all.
            client.Username = reader.ReadCString().Trim();
            client.Username = !String.IsNullOrEmpty(Host.Client.UniqueUserName)
                ? Host.Client.UniqueUserName
                : Host.Client.Settings.username;
            client.LoggedOn = PasswordHashMatches(passwordHash, clientToken, serverToken);

            var packet = new BncsPacket(0x29);
            // Status 1 means the hash matched and 0 means it did not; Handle_0x3a encodes the same
            // result differently.
            packet.InsertInt32(client.LoggedOn ? 1 : 0);

            Send(client, packet.GetData());
        }

        private void Handle_0x30(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_REQUIREDWORK (BW Only)
        {
            var packet = new BncsPacket(0x30);
            // Replies with status 1 and an empty string.
            packet.InsertInt32(1);
            packet.InsertCString("");

            Send(client, packet.GetData());
        }

        private void Handle_0x33(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_AUTH_INFO
        {
            var packet = new BncsPacket(0x33);
            // Echoes the request's first dword, adds three zero dwords, skips the second request
            // dword, then echoes the request's first string.
            packet.InsertInt32(reader.ReadInt32());
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            reader.ReadInt32();
            packet.InsertCString(reader.ReadCString());

            Send(client, packet.GetData());
        }

        private void Handle_0x36(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_CDKEY (OLS) (2)
        {
            var packet = new BncsPacket(0x36);
            // Replies with status 1 and an empty string, without reading the request.
            packet.InsertInt32(1);
            packet.InsertCString("");

            Send(client, packet.GetData());
        }

        private void Handle_0x3a(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_CDKEY2 (BW Only)
        {
            client.X29 = false;
            client.X3A = true;

            var clientToken = reader.ReadInt32();
            var serverToken = reader.ReadInt32();
            var passwordHash = reader.ReadByteArray(20);
            client.Username = reader.ReadCString().Trim();
            client.Username = !String.IsNullOrEmpty(Host.Client.UniqueUserName)
                ? Host.Client.UniqueUserName
                : Host.Client.Settings.username;
            client.LoggedOn = PasswordHashMatches(passwordHash, clientToken, serverToken);

            var packet = new BncsPacket(0x3a);
            // Here 0 means success and 2 means failure, the reverse of the 0x29 status values.
            packet.InsertInt32(client.LoggedOn ? 0 : 2);

            Send(client, packet.GetData());
        }

        private void Handle_0x50(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_STARTADVEX3 (BW Only)
        {
            var packet = new BncsPacket(0x50);
            // Replies with fixed dwords and the same two fixed strings as Handle_0x06.
            packet.InsertInt32(0);
            packet.InsertInt32(1);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertInt32(0);
            packet.InsertCString("IX86ver0.mpq");
            packet.InsertCString("A=119495524 B=1533285173 C=322242335 4 A=A+S B=B^C C=C^A A=A-B");

            Send(client, packet.GetData());
        }

        private void Handle_0x51(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_GETREVISIONCHECKSUM (BW Only)
        {
            var packet = new BncsPacket(0x51);
            // Replies with a zero dword and an empty string.
            packet.InsertInt32(0);
            packet.InsertCString("");

            Send(client, packet.GetData());
        }

        private void Handle_0x53(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_AUTH_ACCOUNTLOGON
        {
            // The 32-byte client key and the name are read in request order. NlsCheck is built
            // from the name exactly as the client sent it, together with the host's password,
            // before that name is replaced by the host's.
            var clientPublicKey = reader.ReadByteArray(32);
            client.Username = reader.ReadCString().Trim();
            client.Nls = new NlsCheck(client.Username, Host.Client.Settings.password, clientPublicKey);
            client.Username = !String.IsNullOrEmpty(Host.Client.UniqueUserName)
                ? Host.Client.UniqueUserName
                : Host.Client.Settings.username;

            var packet = new BncsPacket(0x53);
            packet.InsertInt32(0);
            // The salt and server key come from the NlsCheck just created; Handle_0x54 later
            // verifies the client's proof against this same instance.
            packet.InsertByteArray(client.Nls.Salt);
            packet.InsertByteArray(client.Nls.ServerKey);

            Send(client, packet.GetData());
        }

        private void Handle_0x54(Socket sck, int index, DataReader reader, IpData ip, GatewayClient client) //- SID_AUTH_ACCOUNTLOGONPROOF 
        {
            // A proof that arrives without a prior 0x53 finds Nls null and fails. The reply
            // carries 0 for success or 2 for failure, then twenty zero bytes and an empty string.
            client.LoggedOn = client.Nls != null && client.Nls.Verify(reader.ReadByteArray(20));
            var packet = new BncsPacket(0x54);
            packet.InsertInt32(client.LoggedOn ? 0 : 2);
            packet.InsertByteArray(new byte[20]);
            packet.InsertCString("");

            Send(client, packet.GetData());
        }



        /// <summary>
        /// The old logons' password hash, XSha1(client token, server token, XSha1(password)), is the bot's password's.
        /// </summary>
        private bool PasswordHashMatches(byte[] hash, int clientToken, int serverToken)
        {
            // The password is lower-cased before hashing, so "Secret" and "secret" give the same
            // hash. SequenceEqual also fails on any length mismatch.
            return OldAuth.DoubleHashPassword(Encoding.ASCII.GetBytes(Host.Client.Settings.password.ToLower()), clientToken, serverToken).SequenceEqual(hash);
        }

        #endregion

        #region Sending

        /// <summary>
        /// Sends one binary packet: it raises the debug event, optionally logs, marks the worker as
        /// active, then writes the bytes if the socket is still connected. It looks up
        /// WorkerSockets[client.ClientIndex] directly, so the index must still exist there.
        /// </summary>
        public void Send(GatewayClient client, byte[] data)
        {
            this.SendDebugData(CommunicationDirection.GatewayToClient, client.ClientIndex, data);

            if (PacketLogging)
            {
                lock (LockLog)
                {
                    using (var sw = new StreamWriter((String.Format("{0}{1}.log", LogPath, client.ClientIndex)), true))
                    {
                        sw.WriteLine(string.Format("{0} - {1} : Gateway -> client {2}",
                            DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), client.ClientIndex));
                        sw.WriteLine(MyDataFormatter.Format(data));
                    }
                }
            }
            // lastActive is refreshed before the connected check, so a send attempt counts as
            // activity even if the socket has since closed.
            SyncServer.WorkerSockets[client.ClientIndex].lastActive = DateTime.Now;

            if (client.ClientSocket.Connected)
            {
                client.ClientSocket.Send(data);
            }

        }

        /// <summary>
        /// Sends one text line: a newline is appended and the line is ASCII-encoded. Listeners
        /// receive the text, the log receives the formatted bytes, and nothing is sent once the
        /// worker index is gone from the server.
        /// </summary>
        private void Send(GatewayClient client, string packet)
        {
            packet += Environment.NewLine;
            var data = Encoding.ASCII.GetBytes(packet);

            SendDebugData(CommunicationDirection.GatewayToClient, client.ClientIndex, packet);

            if (PacketLogging)
            {
                lock (LockLog)
                {
                    using (var sw = new StreamWriter((String.Format("{0}{1}.log", LogPath, client.ClientIndex)), true))
                    {
                        sw.WriteLine(string.Format("{0} - {1} : Gateway -> client {2}",
                            DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), client.ClientIndex));
                        sw.WriteLine(MyDataFormatter.Format(data));
                    }
                }
            }

            if (SyncServer.WorkerSockets.ContainsKey(client.ClientIndex))
            {
                SyncServer.WorkerSockets[client.ClientIndex].lastActive = DateTime.Now;

                if (client.ClientSocket.Connected)
                {
                    client.ClientSocket.Send(data);
                }
            }
        }

        #endregion

        #endregion

        #region MenuEvents


        /// <summary>
        /// Opens the settings or debug window when none exists or the previous one was closed and
        /// disposed; a window still open is not opened again. The unload item tears the plugin
        /// down.
        /// </summary>
        public void MenuEventHandler(object sender, EventArgs args)
        {
            var menuItem = (ToolStripMenuItem) sender;
            switch (menuItem.Name)
            {
                case "GatewayConnector_Settings":
                    if (SettingForm1 == null)
                    {
                        SettingForm1 = new SettingsForm(this);
                        Host.ShowForm(SettingForm1);
                    }

                    if (SettingForm1.IsDisposed)
                    {
                        SettingForm1 = new SettingsForm(this);
                        Host.ShowForm(SettingForm1);
                    }
                    break;
                case "GatewayConnector_Debug":
                    if (DebugForm1 == null)
                    {
                        DebugForm1 = new GcDebugWindow(this);
                        Host.ShowForm(DebugForm1);
                    }

                    if (DebugForm1.IsDisposed)
                    {
                        DebugForm1 = new GcDebugWindow(this);
                        Host.ShowForm(DebugForm1);
                    }
                    break;
                case "GatewayConnector_Unload":
                    Unload();
                    break;
            }
        }


        /// <summary>
        /// Host events are detached first, so no chat packet reaches handlers that read Clients
        /// after it is nulled. The server is then stopped and dropped, and the menu is cleared
        /// before the host unloads the plugin.
        /// </summary>
        public void Unload()
        {
            Host.Client.HandleSocketDataV2 -= OnClientOnHandleSocketDataV2;
            Host.Client.HandleSocketEvent -= Client_HandleSocketEvent;

            Clients = null;
            SyncServer.StopServer();
            SyncServer = null;
            Host.SetPluginMenu(null);
            Host.UnloadPlugin();
        }

       
        #endregion
    }
}
