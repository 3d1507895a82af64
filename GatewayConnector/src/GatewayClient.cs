using System.Net.Sockets;

namespace GatewayConnector
{
    /// <summary>
    /// A client of the gateway: its slot, socket, protocol ("1" binary, "3" text) and logon state.
    /// </summary>
    public class GatewayClient
    {
        public int ClientIndex { get; set; }
        public Socket ClientSocket { get; set; }
        public string Protocol { get; set; }
        public string Username { get; set; }
        public bool TelnetLoginStatus { get; set; }
        public bool TelnetPasswordStatus { get; set; }
        public bool TelnetUsernameStatus { get; set; }
        public bool X29 { get; set; }
        public bool X3A { get; set; }
        public bool LoggedOn { get; set; }
        public NlsCheck Nls { get; set; }

        /// <summary>
        /// Only the index is set here. The socket, protocol and username stay null and every flag
        /// stays false until they are assigned.
        /// </summary>
        public GatewayClient(int index)
        {
            ClientIndex = index;
        }
    }

    public enum CommunicationDirection
    {
        ClientToGateway,
        GatewayToClient
    }
}
