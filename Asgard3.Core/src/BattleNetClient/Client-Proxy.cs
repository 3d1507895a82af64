using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Asgard3.Core.BattleNetClient
{
    public partial class BattleNetClient
    {
        /// <summary>
        /// Connects to host:port through the profile's proxy (HTTP CONNECT, SOCKS4 or SOCKS5) and
        /// returns the connection once the proxy has opened the tunnel. A failure is told as a
        /// PROXY error with the proxy's own answer, then thrown.
        /// </summary>
        internal TcpClient ConnectThroughProxy(string host, int port, ServiceType service)
        {
            var client = NewTcpClient();
            try
            {
                PassSocketEvent(ServiceType.PROXY, SocketEvent.Connecting, string.Format("Connecting to the {0} proxy {1}:{2} for {3}...", Settings.ProxyType, Settings.ProxyServer, Settings.ProxyPort, service));
                client.Connect(Settings.ProxyServer, Settings.ProxyPort);
                var stream = client.GetStream();
                switch (Settings.ProxyType)
                {
                    case ProxyType.Socks4:
                        Socks4Connect(stream, host, port);
                        break;
                    case ProxyType.Socks5:
                        Socks5Connect(stream, host, port);
                        break;
                    default:
                        HttpConnect(stream, host, port);
                        break;
                }
                PassSocketEvent(ServiceType.PROXY, SocketEvent.Connected, string.Format("The proxy connected {0} to {1}:{2}.", service, host, port));
                return client;
            }
            catch (Exception ex)
            {
                client.Close();
                PassSocketEvent(ServiceType.PROXY, SocketEvent.Error, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// "CONNECT host:port HTTP/1.0"; any status but 200 fails with the status line. The
        /// answer's header is read a byte at a time, so nothing of the tunnel is read with it.
        /// </summary>
        static void HttpConnect(Stream stream, string host, int port)
        {
            byte[] request = Encoding.ASCII.GetBytes(string.Format("CONNECT {0}:{1} HTTP/1.0\r\nHost: {0}:{1}\r\n\r\n", host, port));
            stream.Write(request, 0, request.Length);
            var header = new StringBuilder();
            while (!header.ToString().EndsWith("\r\n\r\n"))
                header.Append((char)ReadExactly(stream, 1)[0]);
            string status = header.ToString().Split('\r')[0];
            string[] parts = status.Split(' ');
            if (parts.Length < 2 || parts[1] != "200")
                throw new IOException("The HTTP proxy refused: " + status);
        }

        /// <summary>
        /// VN 4, CD 1 (connect), the port, the host's IPv4 address and the user id; 0x5A grants.
        /// </summary>
        void Socks4Connect(Stream stream, string host, int port)
        {
            IPAddress address = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (address == null)
                throw new IOException("The SOCKS4 proxy needs an IPv4 address and " + host + " has none.");
            var request = new MemoryStream();
            request.WriteByte(4);
            request.WriteByte(1);
            request.WriteByte((byte)(port >> 8));
            request.WriteByte((byte)port);
            request.Write(address.GetAddressBytes(), 0, 4);
            byte[] user = Encoding.ASCII.GetBytes((Settings.ProxyUsername ?? "") + "\0");
            request.Write(user, 0, user.Length);
            stream.Write(request.ToArray(), 0, (int)request.Length);
            byte[] reply = ReadExactly(stream, 8);
            if (reply[1] != 0x5A)
                throw new IOException(string.Format("The SOCKS4 proxy refused the connection (0x{0:X2}).", reply[1]));
        }

        /// <summary>
        /// The greeting offers no authentication, and user/password (RFC 1929) when the profile
        /// has a proxy user name; then the connect request, by IPv4 address or by domain name.
        /// </summary>
        void Socks5Connect(Stream stream, string host, int port)
        {
            var state = SOCKS5ConnectState.Handshake;
            bool withUser = !string.IsNullOrEmpty(Settings.ProxyUsername);
            stream.Write(withUser ? new byte[] { 5, 2, (byte)SOCKS5AuthMethods.None, (byte)SOCKS5AuthMethods.UserPass } : new byte[] { 5, 1, (byte)SOCKS5AuthMethods.None }, 0, withUser ? 4 : 3);
            byte method = ReadExactly(stream, 2)[1];
            if (method == (byte)SOCKS5AuthMethods.UserPass && withUser)
            {
                state = SOCKS5ConnectState.Authentication;
                byte[] user = Encoding.ASCII.GetBytes(Settings.ProxyUsername), password = Encoding.ASCII.GetBytes(Settings.ProxyPassword ?? "");
                byte[] auth = new[] { (byte)1, (byte)user.Length }.Concat(user).Concat(new[] { (byte)password.Length }).Concat(password).ToArray();
                stream.Write(auth, 0, auth.Length);
                byte status = ReadExactly(stream, 2)[1];
                if (status != 0)
                    throw new IOException(string.Format("The SOCKS5 proxy refused the user name or password (0x{0:X2}).", status));
            }
            else if (method != (byte)SOCKS5AuthMethods.None)
                throw new IOException(string.Format("The SOCKS5 proxy accepts none of the offered methods during {0} (0x{1:X2}).", state, method));

            state = SOCKS5ConnectState.Request;
            IPAddress address;
            bool isIPv4 = IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetwork;
            byte[] target = isIPv4 ? address.GetAddressBytes() : new[] { (byte)host.Length }.Concat(Encoding.ASCII.GetBytes(host)).ToArray();
            byte[] request = new byte[] { 5, 1, 0, (byte)(isIPv4 ? SOCKS5AddressType.IPv4 : SOCKS5AddressType.Domain) }
                .Concat(target).Concat(new[] { (byte)(port >> 8), (byte)port }).ToArray();
            stream.Write(request, 0, request.Length);
            byte[] reply = ReadExactly(stream, 4);
            if (reply[1] != (byte)SOCKS5Status.Granted)
                throw new IOException(string.Format("The SOCKS5 proxy refused the {0}: {1}.", state, (SOCKS5Status)reply[1]));
            // The address the proxy bound, which the client does not need.
            var bound = (SOCKS5AddressType)reply[3];
            ReadExactly(stream, (bound == SOCKS5AddressType.IPv4 ? 4 : bound == SOCKS5AddressType.IPv6 ? 16 : ReadExactly(stream, 1)[0]) + 2);
        }
    }
}
