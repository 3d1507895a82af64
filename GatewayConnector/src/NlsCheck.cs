using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace GatewayConnector
{
    /// <summary>
    /// The server's side of an NLS (SRP) logon through the gateway: from the client key A of
    /// SID_AUTH_ACCOUNTLOGON it answers a salt and a server key B, and it checks the proof of
    /// SID_AUTH_ACCOUNTLOGONPROOF against the password. Numbers travel as 32 little-endian bytes.
    /// </summary>
    public class NlsCheck
    {
        static readonly BigInteger N = BigInteger.Parse("0F8FF1A8B619918032186B68CA092B5557E976C78C73212D91216F6658523C787", System.Globalization.NumberStyles.HexNumber);
        static readonly BigInteger G = 47;

        readonly string userName;
        readonly byte[] clientKey;
        readonly BigInteger verifier;
        readonly BigInteger secret;

        public byte[] Salt { get; private set; }
        public byte[] ServerKey { get; private set; }

        public NlsCheck(string userName, string password, byte[] clientKey)
        {
            this.userName = userName.ToUpperInvariant();
            this.clientKey = clientKey;
            Salt = RandomBytes(32);
            byte[] x = Sha1(Salt.Concat(Sha1(Encoding.ASCII.GetBytes(this.userName + ":" + password.ToUpperInvariant()))).ToArray());
            verifier = BigInteger.ModPow(G, ToNumber(x), N);
            secret = ToNumber(RandomBytes(32)) % N;
            ServerKey = ToBytes((verifier + BigInteger.ModPow(G, secret, N)) % N);
        }

        /// <summary>
        /// True when the client's proof M1 was made with the password: S = (A * v^u)^b.
        /// </summary>
        public bool Verify(byte[] proof)
        {
            BigInteger u = Sha1(ServerKey).Take(4).Aggregate(BigInteger.Zero, (acc, v) => acc * 256 + v);
            byte[] s = ToBytes(BigInteger.ModPow(ToNumber(clientKey) * BigInteger.ModPow(verifier, u, N) % N, secret, N));
            byte[] even = Sha1(s.Where((v, i) => i % 2 == 0).ToArray()), odd = Sha1(s.Where((v, i) => i % 2 == 1).ToArray());
            byte[] k = Enumerable.Range(0, 40).Select(i => i % 2 == 0 ? even[i / 2] : odd[i / 2]).ToArray();
            byte[] gHash = Sha1(ToBytes(G)), nHash = Sha1(ToBytes(N));
            byte[] xor = gHash.Select((v, i) => (byte)(v ^ nHash[i])).ToArray();
            return Sha1(xor.Concat(Sha1(Encoding.ASCII.GetBytes(userName))).Concat(Salt).Concat(clientKey)
                .Concat(ServerKey).Concat(k).ToArray()).SequenceEqual(proof);
        }

        static BigInteger ToNumber(byte[] littleEndian)
        {
            return new BigInteger(littleEndian.Concat(new byte[] { 0 }).ToArray());
        }

        static byte[] ToBytes(BigInteger value)
        {
            byte[] bytes = value.ToByteArray();
            Array.Resize(ref bytes, 32);
            return bytes;
        }

        static byte[] Sha1(byte[] data)
        {
            using (var sha = SHA1.Create())
                return sha.ComputeHash(data);
        }

        static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }
    }
}
