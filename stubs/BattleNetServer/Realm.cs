// Stand-in for the Battle.net servers (BNCS, BNLS, realm/MCP) for tests and tries; no hash is verified.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace BattleNetServer
{
    internal sealed class RealmCharacter
    {
        public string Account, Name;
        public uint Expires;
        /// <summary>33 bytes: class + 1 at 13, level at 25, 0x80 | creation flags at 26 (0x20 expansion), 0xFF at 30 unless ladder.</summary>
        public byte[] Stats;
    }

    /// <summary>A realm logon of a BNCS client: the cookie its MCP connection presents names it.</summary>
    internal sealed class RealmSession
    {
        public BncsClient Client;
        public string Realm;
        public RealmCharacter Character;
    }

    /// <summary>One MCP connection: the byte 0x01, then (WORD length)(BYTE id)(data) packets, like BNLS.</summary>
    internal sealed class RealmConnection : Connection
    {
        public RealmSession Session;

        public RealmConnection(Server server, Socket socket) : base(server, socket, false)
        {
            var protocol = new byte[1];
            try
            {
                if (socket.Receive(protocol) != 1 || protocol[0] != 0x01)
                {
                    socket.Close();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                socket.Close();
            }
        }

        public override string Name => "MCP " + (Session?.Client.AccountName ?? Endpoint);

        protected override void Handle(byte id, PacketReader r)
        {
            lock (Server.Chat.Sync)
            {
                Server.Chat.HandleRealm(this, id, r);
            }
        }
    }

    /// <summary>The realm list, the realm logon (BNCS) and the characters per realm and account (MCP).</summary>
    internal sealed partial class Chat
    {
        private static readonly string[][] Realms = { new[] { "USEast", "Stand-in realm (east)" }, new[] { "Europe", "Stand-in realm (Europe)" } };
        private const string NameLetters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private readonly Dictionary<uint, RealmSession> realmSessions = new Dictionary<uint, RealmSession>();
        private readonly Dictionary<string, List<RealmCharacter>> realmCharacters = new Dictionary<string, List<RealmCharacter>>(StringComparer.OrdinalIgnoreCase);

        partial void RegisterRealm()
        {
            On(0x40, 3, (client, r) => client.Send(0x40, Realms.Aggregate(new PacketWriter().UInt32(0).UInt32((uint)Realms.Length),
                (w, realm) => w.UInt32(1).String(realm[0]).String(realm[1]))));
            On(0x3E, 3, LogonRealm);
            On(0x0A, 3, EnterChatAsCharacter);
            Disconnected += DropRealmSessions;
        }

        private void DropRealmSessions(BncsClient client)
        {
            realmSessions.Where(s => s.Value.Client == client).Select(s => s.Key).ToList().ForEach(cookie => realmSessions.Remove(cookie));
        }

        /// <summary>SID_LOGONREALMEX: the realm server's address (127.0.0.1, McpPort) and a cookie for MCP_STARTUP.</summary>
        private void LogonRealm(BncsClient client, PacketReader r)
        {
            r.Bytes(24); // client token, password hash
            string title = r.String();
            string realm = Realms.Select(x => x[0]).FirstOrDefault(x => Same(x, title));
            uint cookie = Util.RandomUInt32();
            uint status = realm == null ? 0x80000001 : client.ProductCode != "D2DV" && client.ProductCode != "D2XP" ? 0x80000002 : 0;
            server.AddLog(string.Format("BNCS realm logon {0} {1}: 0x{2:X}", client.Name, title, status));
            if (status != 0)
            {
                client.Send(0x3E, new PacketWriter().UInt32(cookie).UInt32(status));
                return;
            }
            DropRealmSessions(client);
            realmSessions[cookie] = new RealmSession { Client = client, Realm = realm };
            int port = server.McpPort;
            client.Send(0x3E, new PacketWriter().UInt32(cookie).UInt32(0).Bytes(Util.RandomBytes(8)).Bytes(new byte[] { 127, 0, 0, 1 })
                .Bytes(new byte[] { (byte)(port >> 8), (byte)port, 0, 0 }).Bytes(Util.RandomBytes(48)).String(client.AccountName));
        }

        /// <summary>SID_ENTERCHAT after a character logon ("realm,character"): in chat as character*account,
        /// with the product, realm, character and stats as statstring; any other goes to EnterChat.</summary>
        private void EnterChatAsCharacter(BncsClient client, PacketReader r)
        {
            r.String();
            string statstring = r.String();
            RealmSession session = realmSessions.Values.FirstOrDefault(s => s.Client == client && s.Character != null
                && Same(statstring, s.Realm + "," + s.Character.Name));
            if (session == null)
            {
                EnterChat(client, statstring);
            }
            else
            {
                client.UniqueName = session.Character.Name + "*" + client.AccountName;
                client.InChat = true;
                client.Statstring = new string(client.ProductCode.Reverse().ToArray()) + session.Realm + "," + session.Character.Name + ","
                    + new string(session.Character.Stats.Select(b => (char)b).ToArray());
                server.AddLog("BNCS enter chat " + client.UniqueName + " on " + session.Realm);
            }
            client.Send(0x0A, new PacketWriter().String(client.UniqueName).String(client.Statstring).String(client.AccountName));
            EnteredChat?.Invoke(client);
        }

        /// <summary>MCP_STARTUP, MCP_CHARLIST2, MCP_CHARCREATE, MCP_CHARDELETE and MCP_CHARLOGON.</summary>
        internal void HandleRealm(RealmConnection mcp, byte id, PacketReader r)
        {
            if (id == 0x01)
            {
                realmSessions.TryGetValue(r.UInt32(), out RealmSession found);
                mcp.Session = found;
                server.AddLog("MCP startup " + mcp.Name + (found != null ? " on " + found.Realm : ": no Battle.net connection"));
                mcp.Send(0x01, new PacketWriter().UInt32(found != null ? 0u : 0x02u));
                return;
            }
            RealmSession session = mcp.Session;
            if (session == null || !Clients.Contains(session.Client))
            {
                server.AddLog(string.Format("MCP 0x{0:X2} from {1} ignored (no realm logon)", id, mcp.Name));
                return;
            }
            if (!realmCharacters.TryGetValue(session.Realm, out List<RealmCharacter> all))
            {
                all = realmCharacters[session.Realm] = new List<RealmCharacter>();
            }
            List<RealmCharacter> mine = all.Where(c => Same(c.Account, session.Client.AccountName)).ToList();
            string name;
            RealmCharacter character;
            uint result;
            switch (id)
            {
                case 0x19:
                    List<RealmCharacter> shown = mine.Take((int)Math.Min(r.UInt32(), 8)).ToList();
                    mcp.Send(0x19, shown.Aggregate(new PacketWriter().Bytes(BitConverter.GetBytes((ushort)8)).UInt32((uint)mine.Count)
                        .Bytes(BitConverter.GetBytes((ushort)shown.Count)), (w, c) => w.UInt32(c.Expires).String(c.Name).Bytes(c.Stats).Byte(0)));
                    return;
                case 0x02:
                    uint characterClass = r.UInt32();
                    int flags = BitConverter.ToUInt16(r.Bytes(2), 0) & (session.Client.ProductCode == "D2XP" ? 0x64 : 0x44);
                    name = r.String();
                    result = !IsCharacterName(name) ? 0x15u : all.Any(c => Same(c.Name, name)) ? 0x14u : 0u;
                    if (result == 0)
                    {
                        byte[] stats = Enumerable.Repeat((byte)0xFF, 33).ToArray();
                        stats[0] = 0x84;
                        stats[1] = 0x80;
                        stats[13] = (byte)(characterClass + 1);
                        stats[25] = 1;
                        stats[26] = (byte)(0x80 | flags);
                        stats[30] = (flags & 0x40) != 0 ? (byte)0x81 : (byte)0xFF;
                        // The expiry is set once, 90 days ahead, and this stub never checks or
                        // refreshes it. The real realm deletes a character that goes unplayed past
                        // its expiry.
                        uint expires = (uint)(DateTime.UtcNow.AddDays(90) - new DateTime(1970, 1, 1)).TotalSeconds;
                        all.Add(new RealmCharacter { Account = session.Client.AccountName, Name = name, Stats = stats, Expires = expires });
                    }
                    break;
                case 0x0A:
                    r.Bytes(2);
                    name = r.String();
                    character = mine.FirstOrDefault(c => Same(c.Name, name));
                    all.Remove(character);
                    session.Character = session.Character == character ? null : session.Character;
                    result = character != null ? 0u : 0x49u;
                    break;
                case 0x07:
                    name = r.String();
                    character = mine.FirstOrDefault(c => Same(c.Name, name));
                    session.Character = character ?? session.Character;
                    result = character != null ? 0u : 0x46u;
                    break;
                default:
                    server.AddLog(string.Format("MCP 0x{0:X2} unknown, ignored", id));
                    return;
            }
            server.AddLog(string.Format("MCP 0x{0:X2} {1} {2}: 0x{3:X2}", id, mcp.Name, name, result));
            mcp.Send(id, new PacketWriter().UInt32(result));
        }

        /// <summary>2 to 15 letters, with at most one '-' or '_' that is neither first nor last.</summary>
        private static bool IsCharacterName(string name) =>
            name.Length >= 2 && name.Length <= 15 && name.All(c => NameLetters.IndexOf(c) >= 0 || c == '-' || c == '_')
            && name.Count(c => c == '-' || c == '_') <= 1 && NameLetters.IndexOf(name[0]) >= 0 && NameLetters.IndexOf(name[name.Length - 1]) >= 0;
    }
}
