using System.Collections;
using System.Collections.Generic;

namespace GatewayConnector
{
    /// <summary>
    /// What the server knows of one remote address: its open connections and its connect attempts
    /// per timer cycle. An address that tries to connect more than the server's MaxConnections times
    /// in one cycle is banned until the cycle moves on.
    /// </summary>
    public class IpData
    {
        readonly ASyncServer m_Server;
        readonly Dictionary<int, int> m_Attempts = new Dictionary<int, int>();

        public int CurrentConnections;
        public ArrayList Sockets = new ArrayList();

        public IpData(ASyncServer server)
        {
            m_Server = server;
        }

        public void AddConnectAttempt(int cycle)
        {
            lock (m_Attempts)
            {
                int count;
                m_Attempts.TryGetValue(cycle, out count);
                m_Attempts[cycle] = count + 1;
            }
        }

        public bool IsIPBanned()
        {
            lock (m_Attempts)
            {
                int count;
                m_Attempts.TryGetValue(m_Server.CurrentCycle, out count);
                return count > m_Server.MaxConnections;
            }
        }
    }
}
