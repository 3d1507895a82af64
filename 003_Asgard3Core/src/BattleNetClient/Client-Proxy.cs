using System.Net.Sockets;

namespace Asgard3.Core.BattleNetClient
{
    public partial class BattleNetClient
    {
        /// <summary>
        /// Connects to host:port through the profile's proxy (HTTP CONNECT, SOCKS4 or SOCKS5).
        /// </summary>
        internal TcpClient ConnectThroughProxy(string host, int port, ServiceType service)
        {
            throw new System.NotSupportedException("Proxies are not written yet.");
        }
    }
}
