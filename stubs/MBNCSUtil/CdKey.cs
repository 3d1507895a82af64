// Stand-in for the MBNCSUtil library: CD-key decoding, written from the protocol. A 13-digit
// StarCraft key and a 16-character Warcraft II / Diablo II key are checked against their checksum,
// shuffled and unmasked into product, public and private values. A 26-character Warcraft III key is
// read plainly as a base-25 number (private: the low 80 bits, public: the next 24, product: the rest);
// the key makers' own digit shuffle for those keys is not reproduced here.
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;

namespace MBNCSUtil
{
    public class CdKey
    {
        const string Alphabet16 = "246789BCDEFGHJKMNPRTVWXZ";
        const string Alphabet26 = "246789BCDEFGHJKMNPRTVWXYZ";

        public bool IsValid { get; private set; }
        public int Key { get; private set; }
        public int Product { get; private set; }
        public int Value1 { get; private set; }
        public byte[] Value2 { get; private set; }

        public CdKey(string cdkey)
        {
            char[] k = cdkey.ToUpperInvariant().Replace("-", "").Replace(" ", "").ToCharArray();
            Key = k.Length;
            IsValid = k.Length == 13 ? DecodeStarcraft(k) : k.Length == 16 ? DecodeSixteen(k) : k.Length == 26 && DecodeTwentySix(k);
        }

        bool DecodeStarcraft(char[] k)
        {
            if (k.Any(c => !char.IsDigit(c)))
                return false;
            int accum = 3;
            for (int i = 0; i < 12; i++)
                accum += (k[i] - '0') ^ (accum * 2);
            if (accum % 10 != k[12] - '0')
                return false;
            for (int i = 0xC2, pos = 11; i >= 7; i -= 0x11, pos--)
                Swap(k, pos, i % 12);
            Unmask(k, 12);
            Set(int.Parse(new string(k, 0, 2)), int.Parse(new string(k, 2, 7)), uint.Parse(new string(k, 9, 3)));
            return true;
        }

        bool DecodeSixteen(char[] k)
        {
            if (k.Any(c => Alphabet16.IndexOf(c) < 0))
                return false;
            int checksum = 0;
            for (int i = 0, bit = 1; i < 16; i += 2, bit <<= 1)
            {
                int n = Alphabet16.IndexOf(k[i]) * 24 + Alphabet16.IndexOf(k[i + 1]);
                if (n >= 0x100)
                {
                    n -= 0x100;
                    checksum |= bit;
                }
                k[i] = "0123456789ABCDEF"[(n >> 4) & 0xF];
                k[i + 1] = "0123456789ABCDEF"[n & 0xF];
            }
            int v = 3;
            foreach (char c in k)
                v += Convert.ToInt32(c.ToString(), 16) ^ (v * 2);
            if ((v & 0xFF) != checksum)
                return false;
            for (int j = 15; j >= 0; j--)
                Swap(k, j, (j > 8 ? j - 9 : 0xF - (8 - j)) & 0xF);
            Unmask(k, 16);
            Set(Convert.ToInt32(new string(k, 0, 2), 16), Convert.ToInt32(new string(k, 2, 6), 16), Convert.ToUInt32(new string(k, 8, 8), 16));
            return true;
        }

        bool DecodeTwentySix(char[] k)
        {
            if (k.Any(c => Alphabet26.IndexOf(c) < 0))
                return false;
            BigInteger value = k.Aggregate(BigInteger.Zero, (acc, c) => acc * 25 + Alphabet26.IndexOf(c));
            byte[] bytes = value.ToByteArray();
            Array.Resize(ref bytes, 17);
            Product = (int)(value >> 104);
            Value1 = (int)((value >> 80) & 0xFFFFFF);
            Value2 = bytes.Take(10).ToArray();
            return true;
        }

        static void Swap(char[] k, int a, int b)
        {
            char c = k[a];
            k[a] = k[b];
            k[b] = c;
        }

        /// <summary>
        /// From the last character back: digits up to 7 are XORed with the next three bits of the
        /// mask, 8 and 9 with the position's lowest bit.
        /// </summary>
        static void Unmask(char[] k, int length)
        {
            uint mask = 0x13AC9741;
            for (int i = length - 1; i >= 0; i--)
            {
                if (k[i] <= '7')
                {
                    k[i] = (char)((mask & 7) ^ k[i]);
                    mask >>= 3;
                }
                else if (k[i] < 'A')
                    k[i] = (char)((i & 1) ^ k[i]);
            }
        }

        void Set(int product, int publicValue, uint privateValue)
        {
            Product = product;
            Value1 = publicValue;
            Value2 = BitConverter.GetBytes(privateValue);
        }

        /// <summary>
        /// The key's hash for SID_AUTH_CHECK: XSha1 of (client token, server token, product, public,
        /// 0, private) for 13 and 16 characters, SHA-1 of (client token, server token, product,
        /// public, private) for 26.
        /// </summary>
        public byte[] GetHash(int clientToken, int serverToken)
        {
            var data = new[] { clientToken, serverToken, Product, Value1 }.SelectMany(BitConverter.GetBytes);
            if (Key == 26)
                using (var sha = SHA1.Create())
                    return sha.ComputeHash(data.Concat(Value2).ToArray());
            return XSha1.CalculateHash(data.Concat(new byte[4]).Concat(Value2).ToArray());
        }
    }
}
