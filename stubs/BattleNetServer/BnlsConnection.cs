// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries; no hash is verified.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace BattleNetServer
{
    /// <summary>One BNLS client: answers are computed (SHA-1) from what it is sent.</summary>
    internal sealed class BnlsConnection : Connection
    {
        public BnlsConnection(Server server, Socket socket) : base(server, socket, false)
        {
        }

        protected override void Handle(byte id, PacketReader r)
        {
            PacketWriter reply = Reply(id, r);
            if (reply != null)
            {
                Send(id, reply);
            }
        }

        private PacketWriter Reply(byte id, PacketReader r)
        {
            switch (id)
            {
                case 0x00:
                    return null;
                case 0x02:
                    return new PacketWriter().Bytes(Derive32("", Ascii(r.String() + r.String())));
                case 0x03:
                    return new PacketWriter().Bytes(Util.Sha1(r.Bytes(64)));
                case 0x04:
                    byte[] account = Ascii(r.String() + r.String());
                    return new PacketWriter().Bytes(Derive32("salt", account)).Bytes(Derive32("verifier", account));
                case 0x05:
                    return new PacketWriter().Bytes(Derive32("", Ascii(r.String() + r.String() + r.String())));
                case 0x06:
                    byte[] proof = r.Bytes(64);
                    return new PacketWriter().Bytes(Util.Sha1(proof)).Bytes(Derive32("salt", proof)).Bytes(Derive32("verifier", proof));
                case 0x0B:
                    return HashData(r);
                case 0x0C:
                    return CdKeyEx(r);
                case 0x0E: // BNLS_AUTHORIZE: any bot id is welcome
                    return new PacketWriter().UInt32(Util.RandomUInt32());
                case 0x0F: // BNLS_AUTHORIZEPROOF: always authorized
                    return new PacketWriter().UInt32(0);
                case 0x10:
                    return VersionByte(r.UInt32());
                case 0x1A:
                    return VersionCheckEx2(r);
                case 0x7D: // BNLS_WARDEN: 0 seeds the session, 1 answers a packet with a hash of it
                    byte command = r.Byte();
                    uint cookie = r.UInt32();
                    if (command == 0)
                    {
                        return new PacketWriter().Byte(0).UInt32(cookie).Byte(0).UInt16(0);
                    }
                    byte[] answer = Util.Sha1(r.Bytes(r.UInt16()));
                    return new PacketWriter().Byte(1).UInt32(cookie).Byte(0).UInt16((ushort)answer.Length).Bytes(answer);
                default:
                    Server.AddLog(string.Format("BNLS 0x{0:X2} unknown, ignored", id));
                    return null;
            }
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>32 bytes from SHA-1 over label and input: the hash, then the start of the hash of the hash.</summary>
        private static byte[] Derive32(string label, byte[] input)
        {
            byte[] hash = Util.Sha1(Ascii(label).Concat(input).ToArray());
            return hash.Concat(Util.Sha1(hash).Take(12)).ToArray();
        }

        private static PacketWriter VersionByte(uint productId) => productId < 1 || productId > 11
            ? new PacketWriter().UInt32(0)
            : new PacketWriter().UInt32(productId).UInt32(Util.VersionBytes[productId]);

        private static PacketWriter VersionCheckEx2(PacketReader r)
        {
            uint productId = r.UInt32();
            r.UInt32(); // flags
            uint cookie = r.UInt32();
            r.UInt64(); // mpq filetime
            string mpqName = r.String();
            string valueString = r.String();
            var w = new PacketWriter();
            if (productId < 1 || productId > 11)
            {
                return w.UInt32(0).UInt32(0).UInt32(0).String("").UInt32(cookie).UInt32(0);
            }
            // The checksum and exe info are made from the inputs and a fixed string. The real BNLS
            // computes them from the game files, so its answers differ.
            uint checksum = BitConverter.ToUInt32(Util.Sha1(mpqName + valueString), 0);
            string exeInfo = "game.exe 01/01/20 00:00:00 1000000";
            return w.UInt32(1).UInt32(0x01100000 | productId).UInt32(checksum).String(exeInfo)
                .UInt32(cookie).UInt32(Util.VersionBytes[productId]);
        }

        private static PacketWriter HashData(PacketReader r)
        {
            uint size = r.UInt32();
            uint flags = r.UInt32();
            byte[] hash = Util.Sha1(r.Bytes((int)size));
            if ((flags & 2) != 0)
            {
                // Double hash: SHA-1(client token, server token, SHA-1(data)).
                hash = Util.Sha1(new PacketWriter().UInt32(r.UInt32()).UInt32(r.UInt32()).Bytes(hash).ToArray());
            }
            var w = new PacketWriter().Bytes(hash);
            return (flags & 4) != 0 ? w.UInt32(r.UInt32()) : w;
        }

        private static PacketWriter CdKeyEx(PacketReader r)
        {
            uint cookie = r.UInt32();
            byte count = r.Byte();
            r.UInt32(); // flags
            uint serverToken = r.UInt32();
            uint clientToken = Util.RandomUInt32();
            var entries = new PacketWriter();
            uint bitmask = 0;
            byte successes = 0;
            for (int i = 0; i < count; i++)
            {
                string key = r.String().ToUpperInvariant();
                if (!IsValidKey(key))
                {
                    entries.Bytes(new byte[40]);
                    continue;
                }
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);
                byte[] keyHash = Util.Sha1(keyBytes);
                // The product and public values come from a SHA-1 of the key text rather than from
                // decoding the key, so any ASCII alphanumeric key passes, unlike on BNLS.
                uint productValue = keyHash[0];
                uint publicValue = BitConverter.ToUInt32(keyHash, 4);
                byte[] hash = Util.Sha1(new PacketWriter().UInt32(clientToken).UInt32(serverToken)
                    .UInt32(productValue).UInt32(publicValue).Bytes(keyBytes).ToArray());
                entries.UInt32(clientToken).UInt32((uint)key.Length).UInt32(productValue).UInt32(publicValue).UInt32(0).Bytes(hash);
                bitmask |= 1u << i;
                successes++;
            }
            return new PacketWriter().UInt32(cookie).Byte(count).Byte(successes).UInt32(bitmask).Bytes(entries.ToArray());
        }

        private static bool IsValidKey(string key) => key.Length > 0 && key.All(c => c < 128 && char.IsLetterOrDigit(c));
    }
}
