// Stand-in for the MBNCSUtil library: the classic version check, written from the protocol. The
// server's value string sets A, B and C, counts the operations and lists them ("A=A^S" ...); the
// digit of the mpq file name picks the seed XORed into A; every file is read as little-endian
// dwords (S), padded to a multiple of 1024 bytes, each dword running the operations; C is the answer.
using System;
using System.IO;
using System.Linq;

namespace MBNCSUtil
{
    public static class CheckRevision
    {
        static readonly uint[] Seeds = { 0xE7F4CB62, 0xF6A14FFC, 0xAA5504AF, 0x871FCDC2, 0x11BF6A18, 0xC57292E6, 0x7927D27E, 0x2FEC8733 };

        /// <summary>
        /// The mpq's number: the digit before ".mpq" ("ver-IX86-3.mpq" gives 3).
        /// </summary>
        public static int ExtractMPQNumber(string mpqName)
        {
            int dot = mpqName.LastIndexOf('.');
            if (dot < 1 || !char.IsDigit(mpqName[dot - 1]) || mpqName[dot - 1] > '7')
                throw new ArgumentException("The version check file " + mpqName + " names no seed.");
            return mpqName[dot - 1] - '0';
        }

        public static int DoCheckRevision(string valueString, string[] files, int mpqNumber)
        {
            var values = new uint[4];           // A, B, C and S by letter
            string[] tokens = valueString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int opCount = 0, next = 0;
            for (; next < tokens.Length && !int.TryParse(tokens[next], out opCount); next++)
                values[Slot(tokens[next][0])] = uint.Parse(tokens[next].Substring(2));
            string[] ops = tokens.Skip(next + 1).Take(opCount).ToArray();
            if (ops.Length != opCount || ops.Any(o => o.Length != 5 || "+-^".IndexOf(o[3]) < 0))
                throw new ArgumentException("The version check formula is not understood: " + valueString);

            values[0] ^= Seeds[mpqNumber];
            foreach (string file in files)
            {
                byte[] data = File.ReadAllBytes(file);
                int size = data.Length, length = (size + 1023) / 1024 * 1024;
                Array.Resize(ref data, length);
                for (int i = size; i < length; i++)
                    data[i] = (byte)(0xFF - (i - size) % 0xFF);
                for (int i = 0; i < length; i += 4)
                {
                    values[3] = BitConverter.ToUInt32(data, i);
                    foreach (string op in ops)
                    {
                        uint x = values[Slot(op[2])], y = values[Slot(op[4])];
                        values[Slot(op[0])] = op[3] == '+' ? x + y : op[3] == '-' ? x - y : x ^ y;
                    }
                }
            }
            return (int)values[2];
        }

        static int Slot(char name)
        {
            return name == 'S' ? 3 : "ABC".IndexOf(char.ToUpper(name)) is int i && i >= 0 ? i
                : throw new ArgumentException("The version check formula names an unknown value: " + name);
        }
    }
}
