using System;
using System.Security.Cryptography;

namespace Asgard3.Core
{
    /// <summary>
    /// Standard CRC-32 (IEEE, reflected polynomial 0xEDB88320), as zip uses. After ComputeHash,
    /// CrcValue holds the checksum; the hash bytes are the same value, big-endian.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = new uint[256];
        private uint _crc = 0xFFFFFFFF;

        public uint CrcValue { get; private set; }

        static Crc32()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                Table[i] = c;
            }
        }

        public Crc32()
        {
            HashSizeValue = 32;
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Each byte is folded into the low eight bits of the running value through the table.
            // The state carries across calls until HashFinal, so input may arrive in pieces.
            for (int i = ibStart; i < ibStart + cbSize; i++)
                _crc = Table[(_crc ^ array[i]) & 0xFF] ^ (_crc >> 8);
        }

        protected override byte[] HashFinal()
        {
            CrcValue = ~_crc;
            // The state is reset here, so the same instance can hash again without a call to
            // Initialize.
            _crc = 0xFFFFFFFF;
            byte[] hash = BitConverter.GetBytes(CrcValue);
            // On a little-endian machine GetBytes puts the low byte first, and the reverse turns
            // it into big-endian order.
            Array.Reverse(hash);
            return hash;
        }
    }
}
