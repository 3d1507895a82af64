// Stand-in for the MBNCSUtil library (no package registry serves it): a growable little-endian
// packet buffer with the members the bot calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Text;

namespace MBNCSUtil
{
    public class DataBuffer
    {
        private readonly List<byte> m_data = new List<byte>();

        /// <summary>
        /// Strings are written and read one byte a character (ISO-8859-1), so binary text such
        /// as a Diablo II statstring keeps its bytes.
        /// </summary>
        public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public void InsertByte(byte value)
        {
            m_data.Add(value);
        }

        public void InsertInt16(short value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertUInt16(ushort value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertInt32(int value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertUInt32(uint value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertInt64(long value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertUInt64(ulong value)
        {
            m_data.AddRange(BitConverter.GetBytes(value));
        }

        public void InsertByteArray(byte[] value)
        {
            if (value != null)
                m_data.AddRange(value);
        }

        /// <summary>
        /// Writes the text one byte a character followed by a zero byte.
        /// </summary>
        public void InsertCString(string value)
        {
            if (!string.IsNullOrEmpty(value))
                m_data.AddRange(Latin1.GetBytes(value));
            m_data.Add(0);
        }

        public virtual byte[] GetData()
        {
            return m_data.ToArray();
        }

        public virtual int Count
        {
            get { return m_data.Count; }
        }

        /// <summary>
        /// A hex dump of GetData(): sixteen bytes a line, with their printable characters.
        /// </summary>
        public override string ToString()
        {
            return HexDump(GetData());
        }

        public static string HexDump(byte[] data)
        {
            var sb = new StringBuilder();
            for (int line = 0; line < data.Length; line += 16)
            {
                sb.AppendFormat("{0:x4}  ", line);
                var text = new StringBuilder();
                for (int i = line; i < line + 16; i++)
                {
                    if (i < data.Length)
                    {
                        sb.AppendFormat("{0:x2} ", data[i]);
                        text.Append(data[i] >= 0x20 && data[i] < 0x7f ? (char)data[i] : '.');
                    }
                    else
                        sb.Append("   ");
                }
                sb.Append(' ').Append(text).AppendLine();
            }
            return sb.ToString();
        }
    }
}
