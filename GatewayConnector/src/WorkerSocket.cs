using System;
using System.Net.Sockets;

namespace GatewayConnector
{
    /// <summary>
    /// One accepted client connection of the server, with the time it last sent or was sent something.
    /// </summary>
    public class WorkerSocket
    {
        public Socket socket;
        public DateTime lastActive;
        public IpData ip;
        public int index;

        public WorkerSocket(Socket socket, DateTime lastActive, IpData ip, int index)
        {
            this.socket = socket;
            this.lastActive = lastActive;
            this.ip = ip;
            this.index = index;
        }
    }
}
