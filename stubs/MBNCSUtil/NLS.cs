// Stand-in for the MBNCSUtil library: NLS, Battle.net's SRP logon for Warcraft III, written from the
// protocol. Numbers travel as 32 little-endian bytes; N is the protocol's 256-bit modulus and g 47.
// x = SHA-1(salt, SHA-1(USER:PASSWORD)), v = g^x, A = g^a, u = the first four bytes of SHA-1(B)
// read big-endian, S = (B - v)^(a + u*x), K = SHA-1 of S's even and odd bytes interleaved, and the
// proof M1 = SHA-1(SHA-1(g) xor SHA-1(N), SHA-1(USER), salt, A, B, K).
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace MBNCSUtil
{
    public class NLS
    {
        static readonly BigInteger N = BigInteger.Parse("0F8FF1A8B619918032186B68CA092B5557E976C78C73212D91216F6658523C787", System.Globalization.NumberStyles.HexNumber);
        static readonly BigInteger G = 47;

        readonly string userName;
        readonly string password;
        readonly BigInteger a;

        public NLS(string userName, string password)
        {
            this.userName = userName.ToUpperInvariant();
            this.password = password.ToUpperInvariant();
            a = ToNumber(RandomBytes(32)) % N;
        }

        /// <summary>
        /// The client key A, sent in SID_AUTH_ACCOUNTLOGON.
        /// </summary>
        public byte[] LoginChallenge()
        {
            return ToBytes(BigInteger.ModPow(G, a, N));
        }

        /// <summary>
        /// The proof M1 from the salt and the server key B of SID_AUTH_ACCOUNTLOGON's answer.
        /// </summary>
        public byte[] LoginProof(byte[] salt, byte[] serverKey)
        {
            BigInteger x = PrivateValue(salt), b = ToNumber(serverKey);
            BigInteger u = Sha1(serverKey).Take(4).Aggregate(BigInteger.Zero, (acc, v) => acc * 256 + v);
            BigInteger s = BigInteger.ModPow(((b - BigInteger.ModPow(G, x, N)) % N + N) % N, a + u * x, N);
            byte[] sBytes = ToBytes(s);
            byte[] even = Sha1(sBytes.Where((v, i) => i % 2 == 0).ToArray()), odd = Sha1(sBytes.Where((v, i) => i % 2 == 1).ToArray());
            byte[] k = Enumerable.Range(0, 40).Select(i => i % 2 == 0 ? even[i / 2] : odd[i / 2]).ToArray();
            byte[] gHash = Sha1(ToBytes(G)), nHash = Sha1(ToBytes(N));
            byte[] xor = gHash.Select((v, i) => (byte)(v ^ nHash[i])).ToArray();
            return Sha1(xor.Concat(Sha1(Encoding.ASCII.GetBytes(userName))).Concat(salt).Concat(LoginChallenge())
                .Concat(serverKey).Concat(k).ToArray());
        }

        /// <summary>
        /// A new salt and its verifier (64 bytes), sent in SID_AUTH_ACCOUNTCREATE.
        /// </summary>
        public byte[] CreateAccount()
        {
            byte[] salt = RandomBytes(32);
            return salt.Concat(ToBytes(BigInteger.ModPow(G, PrivateValue(salt), N))).ToArray();
        }

        BigInteger PrivateValue(byte[] salt)
        {
            return ToNumber(Sha1(salt.Concat(Sha1(Encoding.ASCII.GetBytes(userName + ":" + password))).ToArray()));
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
