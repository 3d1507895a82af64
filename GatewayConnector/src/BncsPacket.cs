/*
 * Builds an outgoing packet from the DataBuffer payload by adding a 4-byte header: 0xFF, the
 * packet id, and a 16-bit total length that includes the header.
 */
using System;
using System.Text;
using MBNCSUtil;

namespace GatewayConnector
{
    public sealed class BncsPacket : DataBuffer
    {
        private byte m_id;

        public BncsPacket(byte id)
        {
            m_id = id;
        }

        public byte PacketID
        {
            set { m_id = value; }
            get { return m_id; }
        }

        public override byte[] GetData()
        {
            byte[] newData = new byte[Count];
            byte[] baseData = base.GetData();

            newData[0] = 0xFF;
            newData[1] = m_id;

            // The length is written in BitConverter's machine byte order; a 6-byte payload gives
            // Count 10 and the bytes 0A 00 on little-endian machines.
            byte[] sizeData = BitConverter.GetBytes((ushort)(Count & 0xFFFF));
            newData[2] = sizeData[0];
            newData[3] = sizeData[1];

            Buffer.BlockCopy(baseData, 0, newData, 4, baseData.Length);

            return newData;
        }

        /// <summary>
        /// Adds the 4 header bytes, so GetData's array and the length field both cover the header.
        /// </summary>
        public override int Count
        {
            get
            {
                return base.Count + 4;
            }
        }
    }
}
