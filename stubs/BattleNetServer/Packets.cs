// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries; no hash is verified.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace BattleNetServer
{
    /// <summary>Builds packet bodies: little-endian integers, null-terminated ASCII strings.</summary>
    internal sealed class PacketWriter : MemoryStream
    {
        public PacketWriter Byte(byte value)
        {
            WriteByte(value);
            return this;
        }

        public PacketWriter UInt16(ushort value) => Bytes(BitConverter.GetBytes(value));
        public PacketWriter UInt32(uint value) => Bytes(BitConverter.GetBytes(value));
        public PacketWriter UInt64(ulong value) => Bytes(BitConverter.GetBytes(value));
        public PacketWriter String(string value) => Bytes(Encoding.GetEncoding(28591).GetBytes(value ?? "")).Byte(0);

        public PacketWriter Bytes(byte[] value)
        {
            Write(value, 0, value.Length);
            return this;
        }
    }

    /// <summary>Reads packet bodies; throws EndOfStreamException when the packet is too short.</summary>
    internal sealed class PacketReader
    {
        private readonly byte[] data;
        private int position;

        public PacketReader(byte[] data) => this.data = data;

        public byte Byte() => Bytes(1)[0];
        public ushort UInt16() => BitConverter.ToUInt16(Bytes(2), 0);
        public uint UInt32() => BitConverter.ToUInt32(Bytes(4), 0);
        public ulong UInt64() => BitConverter.ToUInt64(Bytes(8), 0);

        public byte[] Bytes(int count)
        {
            if (count < 0 || position + count > data.Length)
            {
                throw new EndOfStreamException("Packet too short.");
            }
            var result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }

        public string String()
        {
            int end = Array.IndexOf(data, (byte)0, position);
            if (end < 0)
            {
                throw new EndOfStreamException("Unterminated string.");
            }
            string result = Encoding.GetEncoding(28591).GetString(data, position, end - position);
            position = end + 1;
            return result;
        }
    }

    /// <summary>Product table, random numbers and hashing, shared by both servers.</summary>
    internal static class Util
    {
        // Index = BNLS product id.
        public static readonly string[] Codes = { "", "STAR", "SEXP", "W2BN", "D2DV", "D2XP", "JSTR", "WAR3", "W3XP", "DRTL", "DSHR", "SSHR" };
        public static readonly uint[] VersionBytes = { 0, 0xD3, 0xD3, 0x4F, 0x0E, 0x0E, 0xA9, 0x1C, 0x1C, 0x2A, 0x2A, 0xA5 };
        public static readonly string[] Names =
        {
            "", "Starcraft", "Starcraft Broodwar", "Warcraft II BNE", "Diablo II", "Diablo II Lord of Destruction",
            "Starcraft Japanese", "Warcraft III", "Warcraft III The Frozen Throne", "Diablo", "Diablo Shareware", "Starcraft Shareware"
        };

        private static readonly Random random = new Random();

        public static int ProductId(string code) => Math.Max(0, Array.IndexOf(Codes, code));
        public static string ProductCode(uint dword) =>
            new string(new[] { (char)(dword >> 24), (char)((dword >> 16) & 0xFF), (char)((dword >> 8) & 0xFF), (char)(dword & 0xFF) });

        public static bool IsNls(string code) => code == "WAR3" || code == "W3XP";
        public static int KeysNeeded(string code) =>
            code == "DRTL" || code == "DSHR" || code == "SSHR" ? 0 : code == "D2XP" || code == "W3XP" ? 2 : 1;

        public static uint RandomUInt32() => BitConverter.ToUInt32(RandomBytes(4), 0);

        public static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            lock (random)
            {
                random.NextBytes(bytes);
            }
            return bytes;
        }

        public static byte[] Sha1(byte[] data)
        {
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        public static byte[] Sha1(string text) => Sha1(Encoding.ASCII.GetBytes(text));
    }

    /// <summary>One client connection: reads framed packets on its own thread and hands them to Handle.</summary>
    internal abstract class Connection
    {
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly bool bncs; // BNCS frame (FF id len16) or BNLS frame (len16 id)
        private readonly object sendLock = new object();

        protected Connection(Server server, Socket socket, bool bncs)
        {
            Server = server;
            this.socket = socket;
            this.bncs = bncs;
            stream = new NetworkStream(socket);
            Endpoint = socket.RemoteEndPoint.ToString();
        }

        protected Server Server { get; }
        protected string Endpoint { get; }
        protected string Kind => bncs ? "BNCS" : "BNLS";
        public virtual string Name => Endpoint;

        public void Run()
        {
            Server.AddLog(Kind + " connect " + Endpoint);
            try
            {
                if (bncs && stream.ReadByte() != 1)
                {
                    Server.AddLog("BNCS " + Endpoint + " did not send protocol byte 0x01, closing");
                    return;
                }
                var reader = new BinaryReader(stream);
                byte[] header;
                while ((header = reader.ReadBytes(bncs ? 4 : 3)).Length == (bncs ? 4 : 3) && (!bncs || header[0] == 0xFF))
                {
                    byte id = bncs ? header[1] : header[2];
                    int length = Math.Max(0, (bncs ? header[2] | header[3] << 8 : header[0] | header[1] << 8) - header.Length);
                    byte[] data = reader.ReadBytes(length);
                    if (data.Length < length)
                    {
                        return;
                    }
                    Server.AddLog(string.Format("{0} 0x{1:X2} from {2}", Kind, id, Name));
                    try
                    {
                        Handle(id, new PacketReader(data));
                    }
                    catch (EndOfStreamException)
                    {
                        Server.AddLog(string.Format("{0} 0x{1:X2} from {2} malformed, ignored", Kind, id, Name));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // The connection ended.
            }
            finally
            {
                Server.AddLog(Kind + " disconnect " + Name);
                Closed();
                socket.Close();
            }
        }

        public void Send(byte id, PacketWriter body)
        {
            byte[] data = body.ToArray();
            byte[] length = BitConverter.GetBytes((ushort)(data.Length + (bncs ? 4 : 3)));
            byte[] header = bncs ? new byte[] { 0xFF, id, length[0], length[1] } : new byte[] { length[0], length[1], id };
            byte[] packet = header.Concat(data).ToArray();
            lock (sendLock)
            {
                try
                {
                    stream.Write(packet, 0, packet.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
                {
                    socket.Close(); // a client that does not read is dropped; its reader thread cleans up
                }
            }
        }

        protected abstract void Handle(byte id, PacketReader r);

        protected virtual void Closed()
        {
        }
    }
}
