using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// The realm (MCP) connection of the Diablo II products: after the account logon the realm
    /// list, the realm logon, a second connection to the realm server for the characters, then
    /// chat as the character.
    /// </summary>
    public partial class BattleNetClient
    {
        private TcpClient _realm;
        private readonly object _realmSendLock = new object();
        private ParseREALM _realmParser;
        private SendREALMPackets _realmPackets;
        private string _realmTitle;

        public bool IsRealmConnected { get; set; }
        /// <summary>
        /// Set by RealmReconnect when the profile cycles its characters: the next character is
        /// then picked from the list instead of the saved one.
        /// </summary>
        public bool IsAutoRealm { get; set; }
        public List<CharacterItem> CharList { get; set; }
        public SendREALMPackets RealmPackets
        {
            get { return _realmPackets ?? (_realmPackets = new SendREALMPackets(this)); }
        }

        /// <summary>
        /// What the realm logon (SID_LOGONREALMEX) answered; MCP_STARTUP sends it back.
        /// </summary>
        public int McpCookie { get; private set; }
        public int McpStatus { get; private set; }
        public byte[] McpChunk1 { get; private set; }
        public byte[] McpChunk2 { get; private set; }
        public string McpUniqueUsername { get; private set; }

        /// <summary>
        /// Logs on to the realm and saves it as the profile's realm.
        /// </summary>
        public void SelectRealm(string realm)
        {
            if (!IsConnected)
                return;
            _realmTitle = Settings.SavedRealm = realm;
            _parser.SendRealmLogon(realm);
        }

        /// <summary>
        /// Logs the character on and saves it as the profile's character; the bot enters chat as
        /// it when the realm accepts.
        /// </summary>
        public void SelectCharacter(string name)
        {
            Settings.SavedRealmCharacter = name;
            RealmPackets.Send0x07(name);
        }

        /// <summary>
        /// Leaves chat and logs on to the realm again, from the realm list; with
        /// CycleRealmCharacters the character after the saved one is picked.
        /// </summary>
        public void RealmReconnect()
        {
            if (!IsConnected)
                return;
            IsAutoRealm = Settings.CycleRealmCharacters && !string.IsNullOrEmpty(Settings.SavedRealmCharacter);
            CloseRealm();
            SendBnetPacket(BattleNetPacketID.SID_LEAVECHAT, new DataBuffer());
            _parser.QueryRealms();
        }

        /// <summary>
        /// Asks for the character list again; it goes to HandleRealmCharList.
        /// </summary>
        public void RealmRepickCharacter()
        {
            if (IsRealmConnected)
                RealmPackets.Send0x19();
        }

        /// <summary>
        /// Asks for the character list, from which ParseREALM picks the next character.
        /// </summary>
        public void RealmAutoRepickCharacter()
        {
            RealmPackets.Send0x19();
        }

        public void SendRealmPacket(BattleNetRealmID id, DataBuffer data)
        {
            var realm = _realm;
            if (realm == null)
                return;
            var packet = new DataBuffer();
            packet.InsertInt16((short)(data.Count + 3));
            packet.InsertByte((byte)id);
            packet.InsertByteArray(data.GetData());
            try
            {
                lock (_realmSendLock)
                    realm.GetStream().Write(packet.GetData(), 0, packet.Count);
                LogPacket((byte)id, ServiceType.REALM, packet.GetData(), SocketAction.Sending);
            }
            catch (Exception ex)
            {
                PassSocketEvent(ServiceType.REALM, SocketEvent.Error, ex.Message);
                CloseRealm();
            }
        }

        /// <summary>
        /// Keeps what the realm logon answered and connects to the realm server it names.
        /// </summary>
        internal void ConnectRealm(string host, int port, int cookie, int status, byte[] chunk1, byte[] chunk2, string uniqueName)
        {
            CloseRealm();
            McpCookie = cookie;
            McpStatus = status;
            McpChunk1 = chunk1;
            McpChunk2 = chunk2;
            McpUniqueUsername = uniqueName;
            _realmParser = _realmParser ?? new ParseREALM(this);
            new Thread(() => RunRealm(host, port)) { IsBackground = true, Name = "MCP " + Settings.username }.Start();
        }

        private void RunRealm(string host, int port)
        {
            TcpClient client = null;
            try
            {
                PassSocketEvent(ServiceType.REALM, SocketEvent.Connecting, string.Format("Connecting to {0}:{1}...", host, port));
                _realm = client = OpenConnection(host, port, ServiceType.REALM);
                PassSocketEvent(ServiceType.REALM, SocketEvent.Connected, "Connected to " + client.Client.RemoteEndPoint);
                var stream = client.GetStream();
                // As on the BNCS connection, the byte 0x01 comes before the first packet.
                stream.WriteByte(0x01);
                RealmPackets.Send0x01();
                while (_realm == client)
                {
                    // (WORD length with the header)(BYTE id)(data): the parser takes the id and data.
                    byte[] body = ReadExactly(stream, BitConverter.ToUInt16(ReadExactly(stream, 2), 0) - 2);
                    var db = new DataBuffer();
                    db.InsertByteArray(body);
                    try
                    {
                        _realmParser.Process(db);
                    }
                    catch (Exception ex)
                    {
                        PassCoreError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                if (client != null && _realm != client)
                    return;
                PassSocketEvent(ServiceType.REALM, SocketEvent.Error, ex.Message);
                CloseRealm();
            }
        }

        /// <summary>
        /// Closes the realm connection; Disconnect calls it with the main one.
        /// </summary>
        internal void CloseRealm()
        {
            var realm = _realm;
            _realm = null;
            IsRealmConnected = false;
            if (realm == null)
                return;
            realm.Close();
            PassSocketEvent(ServiceType.REALM, SocketEvent.Disconnected, "Disconnected.");
        }

        /// <summary>
        /// The character is logged on: enter chat as it ("realm,character").
        /// </summary>
        internal void EnterRealmChat()
        {
            _parser.SendEnterChat(_realmTitle + "," + Settings.SavedRealmCharacter);
        }

        internal void PassRealmList(List<RealmServerItem> realms)
        {
            HandleRealmList?.Invoke(realms);
        }

        internal void PassRealmCharList(List<CharacterItem> characters)
        {
            HandleRealmCharList?.Invoke(characters);
        }

        internal void PassRealmInformation(string message)
        {
            HandleRealmInformation?.Invoke(message);
        }
    }

    internal partial class ParseBNCS
    {
        partial void RegisterRealm()
        {
            BNCS.Add(BattleNetPacketID.SID_QUERYREALMS2, Handle_0x40);
            BNCS.Add(BattleNetPacketID.SID_LOGONREALMEX, Handle_0x3E);
        }

        /// <summary>
        /// Starts the realm logon after the account logon; false when the profile logs on without
        /// a realm, and the client enters chat at once.
        /// </summary>
        bool StartRealmLogon()
        {
            string code; int id, keys;
            Product(con.Settings.client, out code, out id, out keys);
            if (!con.Settings.LoginRealm || (code != "D2DV" && code != "D2XP"))
                return false;
            QueryRealms();
            return true;
        }

        internal void QueryRealms()
        {
            con.SendBnetPacket(BattleNetPacketID.SID_QUERYREALMS2, new DataBuffer());
        }

        /// <summary>
        /// (DWORD client token)(20 bytes: the word "password" hashed twice with both tokens)(STRING realm)
        /// </summary>
        internal void SendRealmLogon(string realm)
        {
            byte[] password = Encoding.ASCII.GetBytes("password");
            var req = new DataBuffer();
            req.InsertInt32(password.Length);
            req.InsertInt32(2);
            req.InsertByteArray(password);
            req.InsertInt32(clientToken);
            req.InsertInt32(serverToken);
            var o = new DataBuffer();
            o.InsertInt32(clientToken);
            o.InsertByteArray(con.BnlsRequest(BnlsPacketID.BNLS_HASHDATA, req).ReadByteArray(20));
            o.InsertCString(realm);
            con.SendBnetPacket(BattleNetPacketID.SID_LOGONREALMEX, o);
        }

        /// <summary>
        /// (DWORD 0)(DWORD count), each (DWORD 1)(STRING title)(STRING description). A saved realm
        /// is logged on to at once; otherwise the list goes to HandleRealmList.
        /// </summary>
        void Handle_0x40(DataReader dr)
        {
            dr.ReadInt32();
            int count = dr.ReadInt32();
            var realms = new List<RealmServerItem>();
            for (int i = 0; i < count; i++)
                realms.Add(new RealmServerItem(dr.ReadInt32(), dr.ReadCString(), dr.ReadCString()));
            if (string.IsNullOrEmpty(con.Settings.SavedRealm))
                con.PassRealmList(realms);
            else
                con.SelectRealm(con.Settings.SavedRealm);
        }

        /// <summary>
        /// (DWORD cookie)(DWORD status)(DWORD[2] chunk 1)(DWORD IP)(DWORD port)(DWORD[12] chunk 2)
        /// (STRING unique name). The IP is in network order, the port a big-endian WORD in the
        /// port's first two bytes. A failure is 8 bytes long: 0x80000001 realm unavailable,
        /// 0x80000002 logon failed; the bot then enters chat without a character.
        /// </summary>
        void Handle_0x3E(DataReader dr)
        {
            int cookie = dr.ReadInt32();
            int status = dr.ReadInt32();
            if (status != 0)
            {
                con.PassRealmInformation(status == unchecked((int)0x80000001) ? "Realm Unavailable." : "Realm Logon Failed.");
                if (con.IsInitializing)
                    SendEnterChat("");
                return;
            }
            byte[] chunk1 = dr.ReadByteArray(8);
            var ip = new IPAddress(dr.ReadByteArray(4));
            byte[] port = dr.ReadByteArray(4);
            byte[] chunk2 = dr.ReadByteArray(48);
            con.ConnectRealm(ip.ToString(), port[0] << 8 | port[1], cookie, status, chunk1, chunk2, dr.ReadCString());
        }
    }
}
