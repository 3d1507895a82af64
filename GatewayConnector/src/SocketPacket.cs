using System.Net.Sockets;

namespace GatewayConnector
{
    /// <summary>
    /// The receive state of one client: the buffer a receive fills, the bytes not yet split into
    /// packets, and the protocol its first byte chose ("1" binary, "3" text; "" until then).
    /// </summary>
    public class SocketPacket
    {
        public Socket socket;
        public int index;
        public byte[] databuffer = new byte[1024];
        public byte[] tempbuffer = new byte[0];
        public bool firsttime = true;
        public string protocol = string.Empty;

        public SocketPacket(Socket socket, int index)
        {
            this.socket = socket;
            this.index = index;
        }
    }
}
