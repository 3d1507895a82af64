// Stand-in for the MBNCSUtil library: reads little-endian values from a received packet, with the
// members the bot calls.
using System;
using System.Text;

namespace MBNCSUtil
{
    public class DataReader
    {
        private readonly byte[] m_data;
        private int m_index;

        public DataReader(byte[] data)
        {
            m_data = data ?? new byte[0];
        }

        public int Position
        {
            get { return m_index; }
        }

        public int Length
        {
            get { return m_data.Length; }
        }

        /// <summary>
        /// Moves the read position forward by the given number of bytes.
        /// </summary>
        public void Seek(int offset)
        {
            m_index += offset;
        }

        public byte ReadByte()
        {
            return m_data[m_index++];
        }

        public short ReadInt16()
        {
            short value = BitConverter.ToInt16(m_data, m_index);
            m_index += 2;
            return value;
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadInt16();
        }

        public int ReadInt32()
        {
            int value = BitConverter.ToInt32(m_data, m_index);
            m_index += 4;
            return value;
        }

        public uint ReadUInt32()
        {
            return (uint)ReadInt32();
        }

        public long ReadInt64()
        {
            long value = BitConverter.ToInt64(m_data, m_index);
            m_index += 8;
            return value;
        }

        public ulong ReadUInt64()
        {
            return (ulong)ReadInt64();
        }

        public byte[] ReadByteArray(int length)
        {
            var value = new byte[length];
            Buffer.BlockCopy(m_data, m_index, value, 0, length);
            m_index += length;
            return value;
        }

        /// <summary>
        /// Reads up to the next zero byte (or the end), one byte a character.
        /// </summary>
        public string ReadCString()
        {
            int end = Array.IndexOf(m_data, (byte)0, m_index);
            if (end < 0)
                end = m_data.Length;
            string value = DataBuffer.Latin1.GetString(m_data, m_index, end - m_index);
            m_index = Math.Min(end + 1, m_data.Length);
            return value;
        }

        /// <summary>
        /// Reads a four-character code stored as a dword (little-endian, so "RATS" on the wire
        /// reads as "STAR"); bytes equal to padding are dropped.
        /// </summary>
        public string ReadDwordString(byte padding)
        {
            byte[] bytes = ReadByteArray(4);
            Array.Reverse(bytes);
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (b != padding)
                    sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
