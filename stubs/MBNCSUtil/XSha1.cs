// Stand-in for the MBNCSUtil library: Battle.net's old-style ("broken") SHA-1 and the password
// hashes built on it, written from the protocol: SHA-1's rounds over 64-byte blocks padded with
// zeros, without the length block, whose message expansion rotates 1 left by the mixed word.
using System;
using System.Linq;

namespace MBNCSUtil
{
    public static class XSha1
    {
        /// <summary>
        /// The five state words, little-endian: 20 bytes.
        /// </summary>
        public static byte[] CalculateHash(byte[] data)
        {
            uint[] h = { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
            for (int block = 0; block == 0 || block < data.Length; block += 64)
            {
                var w = new uint[80];
                Buffer.BlockCopy(data, block, w, 0, Math.Min(64, data.Length - block));
                for (int i = 16; i < 80; i++)
                    w[i] = Rol(1, (int)((w[i - 16] ^ w[i - 8] ^ w[i - 14] ^ w[i - 3]) % 32));
                uint a = h[0], b = h[1], c = h[2], d = h[3], e = h[4];
                for (int i = 0; i < 80; i++)
                {
                    uint f = i < 20 ? ((b & c) | (~b & d)) + 0x5A827999
                        : i < 40 ? (b ^ c ^ d) + 0x6ED9EBA1
                        : i < 60 ? ((b & c) | (b & d) | (c & d)) + 0x8F1BBCDC
                        : (b ^ c ^ d) + 0xCA62C1D6;
                    uint t = Rol(a, 5) + f + e + w[i];
                    e = d; d = c; c = Rol(b, 30); b = a; a = t;
                }
                h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
            }
            return h.SelectMany(BitConverter.GetBytes).ToArray();
        }

        static uint Rol(uint value, int shift)
        {
            return value << shift | value >> (32 - shift) % 32;
        }
    }

    /// <summary>
    /// The account password hashes of the products that log on without NLS.
    /// </summary>
    public static class OldAuth
    {
        /// <summary>
        /// XSha1(client token, server token, XSha1(password)), sent to log on; the single
        /// XSha1(password) is sent when an account is created.
        /// </summary>
        public static byte[] DoubleHashPassword(byte[] password, int clientToken, int serverToken)
        {
            return XSha1.CalculateHash(BitConverter.GetBytes(clientToken).Concat(BitConverter.GetBytes(serverToken))
                .Concat(XSha1.CalculateHash(password)).ToArray());
        }
    }
}
