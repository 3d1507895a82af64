using MBNCSUtil;

namespace GatewayConnector
{
    /// <summary>
    /// Hex dump of a packet (offset, hex bytes, printable characters), as MBNCSUtil's DataBuffer writes it.
    /// </summary>
    public class DataFormatter
    {
        public string Format(byte[] data)
        {
            return DataBuffer.HexDump(data).TrimEnd();
        }
    }
}
