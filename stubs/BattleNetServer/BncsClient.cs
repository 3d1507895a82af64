// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries; no hash is verified.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;

namespace BattleNetServer
{
    /// <summary>One BNCS connection: the logon steps, then chat through Chat. Its state is guarded by Chat.Sync.</summary>
    internal sealed class BncsClient : Connection
    {
        private readonly Stopwatch pingClock = new Stopwatch();
        private uint pingCookie;
        private string pendingNlsAccount;

        public string ProductCode = "", AccountName, UniqueName, Statstring = "", KeyOwner = "", PendingChange;
        public bool AuthInfoDone, AuthChecked, LoggedOn, InChat;
        public uint VersionByte, Flags, Ping;
        public List<ulong> Keys = new List<ulong>();
        public Channel Channel;

        internal static readonly Dictionary<byte, int> RequiredStage = new Dictionary<byte, int>
        {
            { 0x00, 0 }, { 0x25, 0 }, { 0x50, 0 }, { 0x51, 1 }, { 0x3A, 2 }, { 0x3D, 2 }, { 0x52, 2 }, { 0x53, 2 }, { 0x54, 2 },
            { 0x0A, 3 }, { 0x0B, 4 }, { 0x0C, 4 }, { 0x0E, 4 }, { 0x10, 4 }
        };

        public BncsClient(Server server, Socket socket) : base(server, socket, true)
        {
            lock (Server.Chat.Sync)
            {
                Server.Chat.Clients.Add(this);
            }
        }

        public override string Name => UniqueName ?? AccountName ?? Endpoint;
        public string ProductName => Util.Names[Util.ProductId(ProductCode)];

        protected override void Closed() => Server.Chat.Disconnect(this);

        protected override void Handle(byte id, PacketReader r)
        {
            lock (Server.Chat.Sync) // one lock for all shared state; replies and chat events are sent while holding it
            {
                HandleLocked(id, r);
            }
        }

        private void HandleLocked(byte id, PacketReader r)
        {
            // The logon order: each packet needs a stage (0 connected, 1 auth info, 2 authorized, 3 logged on, 4 in chat).
            int stage = InChat ? 4 : LoggedOn ? 3 : AuthChecked ? 2 : AuthInfoDone ? 1 : 0;
            if (!RequiredStage.TryGetValue(id, out int required) || stage < required)
            {
                Server.AddLog(string.Format("BNCS 0x{0:X2} from {1} ignored ({2})", id, Name, required > 0 ? "out of order" : "unknown"));
                return;
            }
            switch (id)
            {
                case 0x00:
                    break;
                case 0x25:
                    if (r.UInt32() == pingCookie && pingClock.IsRunning)
                    {
                        pingClock.Stop();
                        Ping = (uint)pingClock.ElapsedMilliseconds;
                    }
                    break;
                case 0x50:
                    OnAuthInfo(r);
                    break;
                case 0x51:
                    OnAuthCheck(r);
                    break;
                case 0x3A:
                case 0x53:
                    OnLogon(id, r);
                    break;
                case 0x54:
                    r.Bytes(20);
                    if (pendingNlsAccount != null)
                    {
                        Logon(pendingNlsAccount);
                    }
                    Send(0x54, new PacketWriter().UInt32(pendingNlsAccount != null ? 0u : 2u).Bytes(Util.RandomBytes(20)).String(""));
                    if (pendingNlsAccount != null)
                    {
                        Server.Chat.RaiseLoggedOn(this);
                    }
                    break;
                case 0x3D:
                case 0x52:
                    OnCreateAccount(id, r);
                    break;
                default:
                    Server.Chat.Handle(this, id, r);
                    break;
            }
        }

        private void OnAuthInfo(PacketReader r)
        {
            r.Bytes(8); // protocol id, platform
            uint product = r.UInt32();
            uint versionByte = r.UInt32();
            ProductCode = Util.ProductCode(product);
            VersionByte = versionByte;
            AuthInfoDone = true;
            AuthChecked = false;
            pingCookie = Util.RandomUInt32();
            pingClock.Restart();
            Send(0x25, new PacketWriter().UInt32(pingCookie));
            string valueString = string.Format("A={0} B={1} C={2} 4 A=A^S B=B-C C=C+A A=A^B",
                Util.RandomUInt32(), Util.RandomUInt32(), Util.RandomUInt32());
            var w = new PacketWriter().UInt32(Util.IsNls(ProductCode) ? 2u : 0u).UInt32(Util.RandomUInt32())
                .UInt32(Util.RandomUInt32()).UInt64((ulong)DateTime.UtcNow.ToFileTimeUtc())
                .String("ver-IX86-" + Util.RandomUInt32() % 8 + ".mpq").String(valueString);
            Send(0x50, Util.IsNls(ProductCode) ? w.Bytes(new byte[128]) : w);
        }

        private void OnAuthCheck(PacketReader r)
        {
            r.Bytes(12); // client token, exe version, exe hash
            uint keyCount = r.UInt32();
            r.UInt32(); // spawn
            var keys = new List<ulong>();
            for (int i = 0; i < keyCount; i++)
            {
                r.UInt32(); // key length
                ulong productValue = r.UInt32();
                keys.Add(productValue << 32 | r.UInt32());
                r.Bytes(24); // 0, hash
            }
            r.String(); // exe info
            string keyOwner = r.String();
            int productId = Util.ProductId(ProductCode);
            BncsClient holder = Server.Chat.Clients.FirstOrDefault(c => c != this && c.AuthChecked && c.Keys.Intersect(keys).Any());
            // Only the product, version byte, key count and keys held by another client are
            // checked. Battle.net also refuses invalid keys and wrong game files.
            uint result = productId == 0 ? 0x101u
                : VersionByte != Util.VersionBytes[productId] ? 0x100u
                : keyCount < Util.KeysNeeded(ProductCode) ? 0x200u
                : holder != null ? 0x201u : 0u;
            if (result == 0)
            {
                AuthChecked = true;
                Keys = keys;
                KeyOwner = keyOwner;
            }
            Server.AddLog(string.Format("BNCS auth check {0} {1}: 0x{2:X}", Name, ProductCode, result));
            Send(0x51, new PacketWriter().UInt32(result).String(result == 0x201 ? holder.KeyOwner : ""));
        }

        private void OnLogon(byte id, PacketReader r)
        {
            r.Bytes(id == 0x3A ? 28 : 32);
            // Any password is accepted once the account name exists, on both logon paths.
            // Battle.net refuses a wrong password.
            string account = Server.Chat.FindAccount(r.String());
            uint status = account == null ? 1u : 0u;
            if (id == 0x53)
            {
                pendingNlsAccount = account;
                Send(0x53, new PacketWriter().UInt32(status).Bytes(Util.RandomBytes(64)));
                return;
            }
            if (account != null)
            {
                Logon(account);
            }
            Send(0x3A, new PacketWriter().UInt32(status).String(account == null ? "Account does not exist." : ""));
            if (account != null)
            {
                Server.Chat.RaiseLoggedOn(this);
            }
        }

        private void Logon(string account)
        {
            AccountName = account;
            LoggedOn = true;
            Server.AddLog("BNCS logon " + account + " (" + ProductCode + ") from " + Endpoint);
        }

        private void OnCreateAccount(byte id, PacketReader r)
        {
            r.Bytes(id == 0x3D ? 20 : 64);
            string name = r.String();
            int status = Server.Chat.CreateAccount(name);
            Server.AddLog(string.Format("BNCS create account {0}: status {1}", name, status));
            // SID_AUTH_ACCOUNTCREATE numbers the same failures differently.
            int[] nlsStatus = { 0, 7, 8, 9, 4, 5, 10, 11, 12 };
            Send(id, id == 0x3D ? new PacketWriter().UInt32((uint)status).String("") : new PacketWriter().UInt32((uint)nlsStatus[status]));
        }
    }
}
