using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Asgard3.Core.Plugin;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// One Battle.net chat connection: the BNCS socket, the BNLS server that does its hashing,
    /// the channel it is in and the events the programs and plugins listen to. Every event is
    /// raised on the client's own receive thread.
    /// </summary>
    public partial class BattleNetClient
    {
        #region Delegates and events
        public delegate void DelegateHandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o);
        public delegate void DelegateHandleBattleNetLogonEvents(string user, BattleNetLoginEventID evt, string info);
        public delegate void DelegateSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message);
        public delegate void DelegateHandleBattleNetClanEvents(BattleNetPacketID eventId, params object[] o);
        public delegate void DelegateHandleBattleNetFriendEvents(BattleNetPacketID evt, params object[] o);
        public delegate void DelegateHandleBattleNetProfile(BattleNetProfile userprofile);
        public delegate void DelegateHandleMessageSentToBnet(string message);
        public delegate void DelegateHandleRealmList(List<RealmServerItem> realmList);
        public delegate void DelegateHandleRealmCharList(List<CharacterItem> characterList);
        public delegate void DelegateHandleRealmInformation(string message);
        public delegate void DelegateHandleCoreError(Exception ex);
        public delegate void DelegateMessageBox(int style, string text, string caption);
        public delegate void DelegateHandleNewsEventArgs(object sender, NewsEventArgs e);
        public delegate void DelegateBattleNetFilteredUser(object sender, UserItem name);
        public delegate void DelegateHandleSaveEvent(BattleNetClient client);
        public delegate void DelegateSocketData(byte packetid, ServiceType socket, string username, string packet, Color col, SocketAction action);
        public delegate void DelegateSocketDataV2(byte packetid, ServiceType socket, string username, byte[] data, Color col, SocketAction action);

        public event DelegateHandleBattleNetChatEvents HandleBattleNetChatEvents;
        public event DelegateHandleBattleNetLogonEvents HandleBattleNetLogonEvents;
        public event DelegateSocketEvent HandleSocketEvent;
        public event DelegateHandleBattleNetClanEvents HandleBattleNetClanEvents;
        public event DelegateHandleBattleNetFriendEvents HandleBattleNetFriendEvents;
        public event DelegateHandleBattleNetProfile HandleBattleNetProfile;
        public event DelegateHandleMessageSentToBnet HandleMessageSentToBnet;
        public event DelegateHandleRealmList HandleRealmList;
        public event DelegateHandleRealmCharList HandleRealmCharList;
        public event DelegateHandleRealmInformation HandleRealmInformation;
        public event DelegateHandleCoreError HandleCoreError;
        public event DelegateMessageBox HandleMessageBox;
        public event DelegateHandleNewsEventArgs HandleNewsEvent;
        public event DelegateBattleNetFilteredUser HandleUserFiltered;
        public event DelegateHandleSaveEvent HandleSaveEvent;
        public event DelegateSocketData HandleSocketData;
        public event DelegateSocketDataV2 HandleSocketDataV2;
        #endregion

        #region Properties
        public ConnectionSettings Settings { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsInitializing { get; private set; }
        public DateTime ConnectedTime { get; private set; }
        public DateTime ConnectionRequestedTime { get; private set; }
        public EndPoint ConnectedBnetRemoteEndpoint { get; private set; }
        public DateTime LastTalkTime { get; set; }
        /// <summary>
        /// Ticks every second while connected; the keep-alive and plugins' timed work hang on it.
        /// </summary>
        public System.Timers.Timer MyTimer { get; private set; }
        public string UniqueUserName { get; private set; }
        public string CurrentChannel { get; private set; }
        public bool IsOperator { get; private set; }
        public long MessagesFiltered { get; private set; }
        public IWarden WardenHandler { get; set; }

        /// <summary>
        /// The channel the bot last asked to join; a channel it lands in otherwise was forced on it.
        /// </summary>
        internal string RequestedChannel { get; set; }

        /// <summary>
        /// The channel's users; it is the list the profile saves, so both see the same users.
        /// </summary>
        public UserDatabase UserList
        {
            get { return Settings.UserList ?? (Settings.UserList = new UserDatabase()); }
            set { Settings.UserList = value; }
        }

        /// <summary>
        /// A plugin's queue paces outgoing chat and packets; null sends them at once.
        /// </summary>
        public IQueue QueueSystem
        {
            get { return _queue; }
            set
            {
                if (_queue != null)
                {
                    _queue.MessageReady -= SendChat;
                    _queue.PacketReady -= SendRaw;
                }
                _queue = value;
                if (_queue != null)
                {
                    _queue.MessageReady += SendChat;
                    _queue.PacketReady += SendRaw;
                }
            }
        }
        #endregion

        #region Fields
        private IQueue _queue;
        private TcpClient _bncs;
        private TcpClient _bnls;
        private readonly object _sendLock = new object();
        private readonly object _bnlsLock = new object();
        private readonly ParseBNCS _parser;
        private int _timerTicks;
        internal readonly SpamSystem Spam = new SpamSystem();
        #endregion

        public BattleNetClient(ConnectionSettings settings)
        {
            Settings = settings;
            _parser = new ParseBNCS(this);
            MyTimer = new System.Timers.Timer(1000);
            MyTimer.Elapsed += (sender, e) =>
            {
                // SID_NULL every minute keeps the connection alive.
                if (IsConnected && ++_timerTicks % 60 == 0)
                    SendBnetPacket(BattleNetPacketID.SID_NULL, new DataBuffer());
                if (Settings.Idle && CurrentChannel != null && DateTime.Now - LastTalkTime >= TimeSpan.FromMinutes(Settings.IdleTime))
                {
                    // Counted as talk at once, so a queue holding it does not get it again.
                    LastTalkTime = DateTime.Now;
                    EnqueueMessage(Settings.IdleType == AntiIdleType.Uptime
                        ? string.Format("{0} (uptime {1})", Settings.IdleMessage, (DateTime.Now - ConnectedTime).ToReadableString())
                        : Settings.IdleMessage);
                }
            };
        }

        #region Connection
        public void Connect()
        {
            if (IsConnected || IsInitializing)
                return;
            IsInitializing = true;
            ConnectionRequestedTime = DateTime.Now;
            new Thread(Run) { IsBackground = true, Name = "BNCS " + Settings.username }.Start();
        }

        public void Disconnect()
        {
            var bncs = _bncs;
            _bncs = null;
            CloseBnls();
            CloseRealm();
            IsInitializing = false;
            MyTimer.Stop();
            if (bncs == null)
                return;
            bncs.Close();
            bool wasConnected = IsConnected;
            IsConnected = false;
            IsOperator = false;
            CurrentChannel = null;
            UserList.ClearChannel();
            if (wasConnected)
                PassSocketEvent(ServiceType.BNET, SocketEvent.Disconnected, "Disconnected.");
        }

        private void Run()
        {
            TcpClient client = null;
            try
            {
                PassSocketEvent(ServiceType.BNET, SocketEvent.Connecting, string.Format("Connecting to {0}:{1}...", Settings.bnet_server, Settings.bnet_port));
                _bncs = client = OpenConnection(Settings.bnet_server, Settings.bnet_port, ServiceType.BNET);
                IsConnected = true;
                ConnectedTime = DateTime.Now;
                ConnectedBnetRemoteEndpoint = client.Client.RemoteEndPoint;
                LastTalkTime = DateTime.Now;
                _timerTicks = 0;
                MyTimer.Start();
                PassSocketEvent(ServiceType.BNET, SocketEvent.Connected, "Connected to " + ConnectedBnetRemoteEndpoint);

                // The protocol byte 0x01 selects the game protocol before the first packet.
                client.GetStream().WriteByte(0x01);
                _parser.SendAuthInfo();

                var stream = client.GetStream();
                while (_bncs == client)
                {
                    byte[] header = ReadExactly(stream, 4);
                    byte[] packet = new byte[BitConverter.ToUInt16(header, 2)];
                    Buffer.BlockCopy(header, 0, packet, 0, 4);
                    Buffer.BlockCopy(ReadExactly(stream, packet.Length - 4), 0, packet, 4, packet.Length - 4);
                    try
                    {
                        LogPacket(header[1], ServiceType.BNET, packet, SocketAction.Receiving);
                        _parser.Process(packet);
                    }
                    catch (Exception ex)
                    {
                        PassCoreError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                if (client != null && _bncs != client)
                    return;
                PassSocketEvent(ServiceType.BNET, SocketEvent.Error, ex.Message);
                Disconnect();
            }
        }

        /// <summary>
        /// Opens a TCP connection to the host, through the profile's proxy when it has one.
        /// </summary>
        internal TcpClient OpenConnection(string host, int port, ServiceType service)
        {
            if (Settings.UseProxy)
                return ConnectThroughProxy(host, port, service);
            var client = NewTcpClient();
            client.Connect(host, port);
            return client;
        }

        /// <summary>
        /// A socket bound to the profile's LocalIP when one is set.
        /// </summary>
        internal TcpClient NewTcpClient()
        {
            return string.IsNullOrEmpty(Settings.LocalIP) ? new TcpClient() : new TcpClient(new IPEndPoint(IPAddress.Parse(Settings.LocalIP), 0));
        }

        internal static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                    throw new IOException("The server closed the connection.");
                read += n;
            }
            return data;
        }

        internal void LogonFinished(bool success)
        {
            IsInitializing = false;
            if (!success)
                Disconnect();
        }
        #endregion

        #region Sending
        public void EnqueueMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            if (_queue != null)
                _queue.Enqueue(message);
            else
                SendChat(message);
        }

        /// <summary>
        /// Sends a chat line or /command to the channel now.
        /// </summary>
        private void SendChat(string message)
        {
            var db = new DataBuffer();
            db.InsertCString(message);
            string[] words = message.Split(new[] { ' ' }, 2);
            if (words.Length == 2 && (words[0] == "/join" || words[0] == "/j"))
                RequestedChannel = words[1];
            SendBnetPacket(BattleNetPacketID.SID_CHATCOMMAND, db);
            LastTalkTime = DateTime.Now;
            HandleMessageSentToBnet?.Invoke(message);
        }

        /// <summary>
        /// Goes through the queue, like chat, when a plugin has set one. A join records its
        /// channel as the one asked for, as a typed /join does.
        /// </summary>
        public void EnqueueBnetPacket(BattleNetPacketID id, DataBuffer data)
        {
            if (id == BattleNetPacketID.SID_JOINCHANNEL)
            {
                var reader = new DataReader(data.GetData());
                reader.Seek(4);
                RequestedChannel = reader.ReadCString();
            }
            if (_queue != null)
                _queue.EnqueuePacket(BuildPacket(id, data));
            else
                SendBnetPacket(id, data);
        }

        public void SendBnetPacket(BattleNetPacketID id, DataBuffer data)
        {
            SendRaw(BuildPacket(id, data));
        }

        /// <summary>
        /// Puts a plugin's handler in place of the client's own for one message id and returns the
        /// one it replaced.
        /// </summary>
        public ParseCallback OverrideBattleNetPacket(BattleNetPacketID id, ParseCallback callback)
        {
            return _parser.OverrideCallback(id, callback);
        }

        private static byte[] BuildPacket(BattleNetPacketID id, DataBuffer data)
        {
            var packet = new DataBuffer();
            packet.InsertByte(0xFF);
            packet.InsertByte((byte)id);
            packet.InsertInt16((short)(data.Count + 4));
            packet.InsertByteArray(data.GetData());
            return packet.GetData();
        }

        /// <summary>
        /// Writes a complete BNCS packet, as built by BuildPacket or released by the queue.
        /// </summary>
        private void SendRaw(byte[] packet)
        {
            var bncs = _bncs;
            if (bncs == null || !IsConnected)
                return;
            try
            {
                lock (_sendLock)
                    bncs.GetStream().Write(packet, 0, packet.Length);
                LogPacket(packet[1], ServiceType.BNET, packet, SocketAction.Sending);
            }
            catch (Exception ex)
            {
                PassSocketEvent(ServiceType.BNET, SocketEvent.Error, ex.Message);
                Disconnect();
            }
        }

        /// <summary>
        /// Sends one request to the BNLS server and waits for its answer with the same id; the
        /// BNLS connection is opened on first use and kept until Disconnect. With local hashes
        /// the same requests are answered here, but for warden, which only the BNLS server does.
        /// </summary>
        internal DataReader BnlsRequest(BnlsPacketID id, DataBuffer data)
        {
            if ((Settings.connectiontype == ConnectionType.Hashes || Settings.connectiontype == ConnectionType.EMNet) && id != BnlsPacketID.BNLS_Warden)
                return LocalHashes.Answer(this, id, data);
            lock (_bnlsLock)
            {
                if (_bnls == null)
                {
                    PassSocketEvent(ServiceType.BNLS, SocketEvent.Connecting, string.Format("Connecting to {0}:{1}...", Settings.bnls_server, Settings.bnls_port));
                    _bnls = OpenConnection(Settings.bnls_server, Settings.bnls_port, ServiceType.BNLS);
                    PassSocketEvent(ServiceType.BNLS, SocketEvent.Connected, "Connected to " + _bnls.Client.RemoteEndPoint);
                }
                var packet = new DataBuffer();
                packet.InsertInt16((short)(data.Count + 3));
                packet.InsertByte((byte)id);
                packet.InsertByteArray(data.GetData());
                var stream = _bnls.GetStream();
                stream.Write(packet.GetData(), 0, packet.Count);
                LogPacket((byte)id, ServiceType.BNLS, packet.GetData(), SocketAction.Sending);
                while (true)
                {
                    byte[] header = ReadExactly(stream, 3);
                    byte[] body = ReadExactly(stream, BitConverter.ToUInt16(header, 0) - 3);
                    LogPacket(header[2], ServiceType.BNLS, body, SocketAction.Receiving);
                    if (header[2] == (byte)id)
                        return new DataReader(body);
                }
            }
        }

        private void CloseBnls()
        {
            lock (_bnlsLock)
            {
                if (_bnls == null)
                    return;
                _bnls.Close();
                _bnls = null;
                PassSocketEvent(ServiceType.BNLS, SocketEvent.Disconnected, "Disconnected.");
            }
        }
        #endregion

        #region Raising events
        private void LogPacket(byte id, ServiceType service, byte[] data, SocketAction action)
        {
            string direction = action == SocketAction.Sending ? "sending" : "receiving";
            TextPacket(id, service, Settings.username, DataBuffer.HexDump(data), action == SocketAction.Sending ? Color.Yellow : Color.Cyan, direction);
            TextPacketV2(id, service, Settings.username, data, action == SocketAction.Sending ? Color.Yellow : Color.Cyan, direction);
        }

        public void TextPacket(byte packetId, ServiceType service, string user, string text, Color color, string direction)
        {
            HandleSocketData?.Invoke(packetId, service, user, text, color, direction == "sending" ? SocketAction.Sending : SocketAction.Receiving);
        }

        public void TextPacketV2(byte packetId, ServiceType service, string user, byte[] data, Color color, string direction)
        {
            HandleSocketDataV2?.Invoke(packetId, service, user, data, color, direction == "sending" ? SocketAction.Sending : SocketAction.Receiving);
        }

        internal void PassSocketEvent(ServiceType service, SocketEvent evt, string message)
        {
            HandleSocketEvent?.Invoke(service, evt, Settings.username, message);
        }

        internal void PassLogonEvent(BattleNetLoginEventID evt, string info)
        {
            HandleBattleNetLogonEvents?.Invoke(Settings.username, evt, info);
        }

        internal void PassChatEvent(BattleNetChatEventID evt, params object[] o)
        {
            HandleBattleNetChatEvents?.Invoke(evt, o);
        }

        internal void PassCoreError(Exception ex)
        {
            HandleCoreError?.Invoke(ex);
        }

        internal void PassSaveEvent()
        {
            HandleSaveEvent?.Invoke(this);
        }

        /// <summary>
        /// Marks the user filtered, lists it with the filtered users, counts it and tells the
        /// listeners.
        /// </summary>
        internal void PassUserFiltered(UserItem user)
        {
            user.IsFiltered = true;
            if (!UserList.UsersBanned.Contains(user))
                UserList.UsersBanned.Add(user);
            MessagesFiltered++;
            HandleUserFiltered?.Invoke(this, user);
        }

        internal void EnteredChat(string uniqueName)
        {
            UniqueUserName = uniqueName;
        }

        internal void JoinedChannel(string channel)
        {
            CurrentChannel = channel;
            IsOperator = false;
            UserList.ClearChannel();
        }

        internal void UpdateOperator(BattleNetFormatUser user)
        {
            if (string.Equals(user.UnformattedName, UniqueUserName, StringComparison.OrdinalIgnoreCase))
                IsOperator = user.IsOperator;
        }
        #endregion
    }
}
