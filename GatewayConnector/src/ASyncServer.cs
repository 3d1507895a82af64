/*
 * Runs an IPv4 TCP server that accepts clients asynchronously, gives each a reusable integer slot,
 * keeps per-address connection data, and splits incoming bytes into messages raised through
 * Event_DataReceived. Listen binds, posts an accept and starts a 10-second timer. OnClientConnect
 * calls CreateClient to pick a slot and record the address, then WaitForData, whose completion
 * OnDataReceived appends bytes to the packet's accumulation buffer, frames them by their first
 * byte and calls WaitForData again. The timer advances a cycle counter and shuts down banned or
 * idle clients. Slots freed by passClientDisconnected go into a free list that CreateClient
 * reuses, with lockWorkers guarding the slot tables.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Timers;

namespace GatewayConnector
{
    public class ASyncServer
    {

        #region delgates

        public delegate void Handle_ClientConnected(int index);
        public delegate void Handle_ClientDisconnected(int index);
        /// <summary>
        /// index is the slot key in WorkerSockets, and ip is the record shared by every connection
        /// from the same remote address.
        /// </summary>
        public delegate void Handle_DataReceived(Socket sck, int index, byte[] data, IpData ip);
        public delegate void Handle_SocketException(SocketException ex);
        public delegate void Handle_Exception(Exception ex);
        public delegate void Handle_SocketInformation(string message);
        public delegate void Handle_TimerElapsed();

        #endregion

        #region events

        /// <summary>
        /// Events are raised from socket callback and timer threads, not from the thread that
        /// called Listen.
        /// </summary>
        public event Handle_DataReceived Event_DataReceived;
        public event Handle_ClientConnected Event_ClientConnected;
        public event Handle_ClientDisconnected Event_ClientDisconnected;
        public event Handle_SocketInformation Event_SocketInformation;
        public event Handle_SocketException Event_SocketError;
        public event Handle_Exception Event_Error;
        public event Handle_TimerElapsed Event_TimerElapsed;

        #endregion

        #region variables

        #region Threads

        private Thread m_Thread;
        /// <summary>
        /// Set for the length of a timer sweep so that a tick arriving while a sweep is running
        /// skips its own sweep.
        /// </summary>
        private bool m_Active = false;

        #endregion

        #region Timer

        System.Timers.Timer m_Timer = new System.Timers.Timer();
        int m_LastIndex = -1;

        #endregion

        #region misc

        /// <summary>
        /// Per-address limit checked in WaitForData after the new connection is already counted, so
        /// 50 allows 50 concurrent connections and refuses the 51st.
        /// </summary>
        public int MaxConnections = 50;
        /// <summary>
        /// Sent to a refused connection before it is shut down, when not null.
        /// </summary>
        public byte[] MaxConnectionsPacket = null;

        /// <summary>
        /// Keyed by the address text from RemoteIP.
        /// </summary>
        Dictionary<String, IpData> m_IpData = new Dictionary<string, IpData>();

        #endregion

        #region Sockets

        /// <summary>
        /// Created on the first WaitForData and reused for every receive after that.
        /// </summary>
        AsyncCallback m_WorkerCallBack;
        Socket m_MainSocket;

        Dictionary<int, WorkerSocket> m_WorkerSockets = new Dictionary<int, WorkerSocket>();
        public Dictionary<int, WorkerSocket> WorkerSockets
        {
            get { return m_WorkerSockets; }
            set
            {
                // Only the setter takes the lock; reads of WorkerSockets go through without it.
                lock (lockWorkers)
                {
                    m_WorkerSockets = value;
                }

            }
        }
        object lockWorkers = new object();

        /// <summary>
        /// Slot indices released by passClientDisconnected; CreateClient takes the first one before
        /// it grows m_ClientCount.
        /// </summary>
        ArrayList m_OpenClients = new ArrayList();
        /// <summary>
        /// Next never-used slot index; it grows only when the free list is empty.
        /// </summary>
        int m_ClientCount;
        /// <summary>
        /// Byte offset inside a protocol "1" message where its 16-bit length is read with
        /// BitConverter; with the default 2, the bytes FF 0F 08 00 give a length of 8.
        /// </summary>
        int m_LenStart = 2;
        /// <summary>
        /// When set, the first receive completion of each connection is dropped without calling
        /// EndReceive.
        /// </summary>
        bool m_IgnoreFirstPacket;


        public int LenStart
        {
            get { return m_LenStart; }
            set { m_LenStart = value; }
        }

        public bool IgnoreFirstPacket
        {
            get { return m_IgnoreFirstPacket; }
            set { m_IgnoreFirstPacket = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Counts the first 30 ticks, about five minutes, during which CurrentCycle does not
        /// advance.
        /// </summary>
        int m_TimerTick;
        /// <summary>
        /// Passed to IpData.AddConnectAttempt; it rises by one per tick after the first 30 and goes
        /// back to 0 on the tick after it reaches 1,000,001.
        /// </summary>
        public Int32 CurrentCycle = 0;

        public ASyncServer()
        {
            
            
        }

        /// <summary>
        /// Only the listening socket is released. A pending accept then ends with
        /// ObjectDisposedException, which OnClientConnect swallows without posting another accept.
        /// </summary>
        public void StopServer()
        {
            if (m_MainSocket == null)
            {
                return;
            }

            if(m_MainSocket.Connected)
            m_MainSocket.Close();
            if(m_MainSocket.IsBound)
            m_MainSocket.Dispose();
        }

        /// <summary>
        /// A port or backlog of 0 returns without creating a socket. Only SocketException is caught
        /// and passed on; other exceptions reach the caller.
        /// </summary>
        public void Listen(int port, int backlog)
        {
            try
            {
                if (port == 0)
                {
                    return;
                }

                if (backlog == 0)
                {
                    return;
                }

                m_MainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // IPAddress.Any binds every local IPv4 interface.
                IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, port);

                m_MainSocket.Bind(ipLocal);

                m_MainSocket.Listen(backlog);

                // One accept is pending at a time; OnClientConnect posts the next.
                m_MainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);


                passSocketInformation("Server listening on port {0}", port);

                // The thread ends once StartTimer returns, while the timer goes on raising
                // Elapsed.
                ThreadStart starter = this.StartTimer;
                m_Thread = new Thread(starter);
                m_Thread.Start();

            }
            catch (SocketException se)
            {
                passSocketException(se);
            }
        }

        public void StartTimer()
        {
            m_Timer = new System.Timers.Timer();
            // Interval in milliseconds, so a tick every 10 seconds.
            m_Timer.Interval = 10000;
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(m_Timer_Elapsed);
            m_Timer.Start();
        }

        #region events

        /// <summary>
        /// Each tick raises Event_TimerElapsed, advances the cycle counter, then sweeps the slots.
        /// </summary>
        private void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            passTimerElapsed();

            if (m_TimerTick > 29)
            {
                if (CurrentCycle > 1000000)
                {
                    CurrentCycle = 0;
                }
                else
                {
                    CurrentCycle++;
                }
            }
            else
            {
                m_TimerTick++;
            }

            if (m_Active == false)
            {
                if (WorkerSockets.Count > 0)
                {
                    m_Active = true;
                    int current = 0;
                    try
                    {
                        // The clients' slots, which have gaps where clients have gone.
                        int[] slots;
                        // The keys are copied under the lock so that clients removed during the
                        // sweep do not disturb the loop.
                        lock (lockWorkers)
                            slots = new List<int>(WorkerSockets.Keys).ToArray();

                        while (current != slots.Length)
                        {

                            // A slot removed since the copy makes this lookup throw, and the empty
                            // catch then ends the sweep for this tick.
                            IpData ipInfo = m_IpData[RemoteIP(WorkerSockets[slots[current]].socket)];
                            if (ipInfo.IsIPBanned())
                            {
                                // Disconnect client


                                WorkerSockets[slots[current]].socket.Shutdown(SocketShutdown.Both);
                                // Frees the slot and raises Event_ClientDisconnected.
                                passClientDisconnected(slots[current]);
                                current++;

                            }
                            else
                            {
                                TimeSpan timeSince = TimeSpan.FromTicks(DateTime.Now.Ticks - WorkerSockets[slots[current]].lastActive.Ticks);

                                // lastActive is refreshed by OnDataReceived on each receive
                                // completion, so a client that sends nothing for over a minute is
                                // shut down by the next sweep.
                                if (timeSince.TotalMinutes > 1) // Idle limit is 60 seconds
                                {
                                    WorkerSockets[slots[current]].socket.Shutdown(SocketShutdown.Both);
                                    passClientDisconnected(slots[current]);
                                } 

                                current++;

                            }

                        }
                    }
                    catch
                    {
                    }
                    // Reached even after an exception, so later ticks can sweep again.
                    m_Active = false;
                }
            }

        }
        #endregion

        #region Pass events to caller

        /// <summary>
        /// Each pass method raises its event only when a handler is attached, so the server runs
        /// with none.
        /// </summary>
        void passSocketException(SocketException se)
        {
            if (Event_SocketError != null)
            {
                Event_SocketError(se);
            }
        }
        void passError(Exception ex)
        {
            if (Event_Error != null)
            {
                Event_Error(ex);
            }
        }
        void passSocketInformation(string message)
        {
            if (Event_SocketInformation != null)
            {
                Event_SocketInformation(message);
            }
        }

        void passSocketInformation(string format, params object[] args)
        {
            if (Event_SocketInformation != null)
            {
                Event_SocketInformation(string.Format(format, args));
            }
        }

        /// <summary>
        /// Lowers the address's connection count, puts the slot on the free list and removes it
        /// from WorkerSockets, all under the lock. A second call for a slot that has already been
        /// removed fails at the lookup, so it is swallowed and no second event is raised.
        /// </summary>
        void passClientDisconnected(int index)
        {
            try
            {
                lock (lockWorkers)
                {
                    IpData ip = m_IpData[RemoteIP(WorkerSockets[index].socket)];
                    ip.Sockets.Remove(WorkerSockets[index]);
                    ip.CurrentConnections--;

                    if (!m_OpenClients.Contains(index)) // Avoid freeing the same slot twice
                    {
                        m_OpenClients.Add(index);
                        WorkerSockets.Remove(index);
                    }
                }
                // Raised outside the lock, so handlers may call back into the server.
                if (Event_ClientDisconnected != null)
                {
                    Event_ClientDisconnected(index);
                }
            }
            catch
            {
            }
        }
        void passClientConnected(int index)
        {
            if (Event_ClientConnected != null)
            {
                Event_ClientConnected(index);
            }
        }
        /// <summary>
        /// Handler exceptions are swallowed, so a failing handler does not stop the receive loop in
        /// OnDataReceived.
        /// </summary>
        void passDataReceived(Socket sck, int index, byte[] data, IpData ip)
        {
            try
            {
                if (Event_DataReceived != null)
                {
                    Event_DataReceived(sck, index, data, ip);
                }
            }
            catch (Exception ex)
            {
            }
        }

        void passTimerElapsed()
        {
            if (Event_TimerElapsed != null)
            {
                Event_TimerElapsed();
            }
        }
        #endregion


        #region shared
        /// <summary>
        /// With slots 0, 1 and 2 in use and 1 freed, the next client gets 1 and the one after that
        /// gets 3. The address record is created or updated in the same lock.
        /// </summary>
        int CreateClient(IAsyncResult asyn)
        {
            lock (lockWorkers)
            {
                int index = m_ClientCount;

                if (m_OpenClients.Count > 0)
                {
                    index = (int)m_OpenClients[0];
                    m_OpenClients.Remove(index);
                }
                else
                {
                    m_ClientCount++;
                }

                Socket tempSkt = m_MainSocket.EndAccept(asyn);
                string ipRemote = RemoteIP(tempSkt);

                IpData ipStore;
                // Check if IP already has a connection.
                if (m_IpData.ContainsKey(ipRemote))
                {
                    ipStore = m_IpData[ipRemote];
                    ipStore.AddConnectAttempt(CurrentCycle);
                    ipStore.Sockets.Add(tempSkt);
                    ipStore.CurrentConnections++;

                }
                else // Add to ip list
                {
                    ipStore = new IpData(this);
                    ipStore.CurrentConnections++;
                    ipStore.AddConnectAttempt(CurrentCycle);
                    m_IpData.Add(ipRemote, ipStore);
                }

                // Add worker socket
                if (WorkerSockets.ContainsKey(index))
                {
                    // A reused slot overwrites the entry that is still stored under that key.
                    WorkerSockets[index] = new WorkerSocket(tempSkt, DateTime.Now, ipStore, index);
                }
                else
                {
                    WorkerSockets.Add(index, new WorkerSocket(tempSkt, DateTime.Now, ipStore, index));
                }

                return index;
            }
        }

        /// <summary>
        /// Refuses the connection when its address is over MaxConnections or banned, then posts a
        /// receive into the packet's data buffer, with the packet as state for OnDataReceived.
        /// </summary>
        public void WaitForData(SocketPacket sckPck)
        {
            if (m_WorkerCallBack == null)
            {
                m_WorkerCallBack = new AsyncCallback(OnDataReceived);
            }

            IpData ip = m_IpData[RemoteIP(sckPck.socket)];

            if (ip.CurrentConnections > MaxConnections)
            {
                if (MaxConnectionsPacket != null)
                {
                    sckPck.socket.Send(MaxConnectionsPacket);
                }
                sckPck.socket.Shutdown(SocketShutdown.Both);

                passClientDisconnected(sckPck.index);
            }

            if (ip.IsIPBanned())
            {
                sckPck.socket.Shutdown(SocketShutdown.Both);
                passClientDisconnected(sckPck.index);
            }

            try
            {
                // A failure while starting the receive frees the slot instead of throwing.
                sckPck.socket.BeginReceive(sckPck.databuffer, 0, sckPck.databuffer.Length, SocketFlags.None, m_WorkerCallBack, sckPck);

            }
            catch (SocketException)
            {
                passClientDisconnected(sckPck.index);
            }
            catch (Exception)
            {
                passClientDisconnected(sckPck.index);
            }
        }

        /// <summary>
        /// Completes one receive and frames the accumulated bytes by protocol: the first byte of a
        /// stream picks the protocol and is delivered alone, then whole messages are delivered and
        /// any unfinished tail is kept or discarded depending on the protocol.
        /// </summary>
        public void OnDataReceived(IAsyncResult asyn)
        {
            SocketPacket theSockId = (SocketPacket)asyn.AsyncState;

            // A slot already freed by the timer or an earlier disconnect ends the loop for this
            // packet.
            if (!m_IpData.ContainsKey(RemoteIP(theSockId.socket)) || !WorkerSockets.ContainsKey(theSockId.index))
            {
                passClientDisconnected(theSockId.index);
                return;
            }

            IpData ipStore = m_IpData[RemoteIP(theSockId.socket)];

            if (ipStore.IsIPBanned())
            {
                passClientDisconnected(theSockId.index);
				return;
            }

            try
            {
                WorkerSockets[theSockId.index].lastActive = DateTime.Now;
            }
            catch
            {
                return;
            }

            int iRx = 0;

            // The pending receive is abandoned and a new one is posted into a fresh 1024-byte
            // buffer.
            if (theSockId.firsttime && m_IgnoreFirstPacket)
            {
                theSockId.firsttime = false;
                theSockId.databuffer = new byte[1024];
                WaitForData(theSockId);
                return;
            }


            try
            {
                // Zero bytes means the peer closed the connection.
                iRx = theSockId.socket.EndReceive(asyn);

            }
            catch (SocketException se)
            {
                passClientDisconnected(theSockId.index);
                passSocketException(se);
                return;
            }
            catch (Exception ex)
            {
                passClientDisconnected(theSockId.index);
                passError(ex);
            }
            if (iRx == 0)
            {
                passClientDisconnected(theSockId.index);
                return;
            }

            int curBufferLen = theSockId.tempbuffer.Length;

            // Appends the new bytes after leftovers from earlier reads; with 3 bytes left over and
            // iRx = 5, the buffer grows to 8 and the new bytes land at 3 to 7.
            Array.Resize(ref theSockId.tempbuffer, theSockId.tempbuffer.Length + iRx);
            Array.Copy(theSockId.databuffer, 0, theSockId.tempbuffer, curBufferLen, iRx);


            // A one-byte read resets the protocol, so that byte is read as a new selector.
            if (iRx == 1)
            {
                theSockId.protocol = string.Empty;
            }

            if (theSockId.protocol == string.Empty)
            {
                // The selector is the decimal text of the first byte, so byte 1 gives "1" and byte
                // 3 gives "3".
                theSockId.protocol = theSockId.tempbuffer[0].ToString();

                if (theSockId.protocol == "1")
                {
                    if (theSockId.tempbuffer.Length > 1)
                    {
                        passDataReceived(theSockId.socket, theSockId.index,
                                    new byte[1] { theSockId.tempbuffer[0] }, ipStore);

                        Array.Copy(theSockId.tempbuffer, 1, theSockId.tempbuffer, 0, theSockId.tempbuffer.Length - 1);
                        Array.Resize(ref theSockId.tempbuffer, theSockId.tempbuffer.Length - 1);
                    }
                    else
                    {
                        byte[] temparray = new byte[1];
                        Array.Copy(theSockId.tempbuffer, 0, temparray, 0, 1);
                        passDataReceived(theSockId.socket, theSockId.index,
                                    temparray, ipStore);
                        theSockId.tempbuffer = new byte[0];
                        WaitForData(theSockId);
                        return;
                    }

                }
                else
                {
                    // Other selectors: with fewer than 5 bytes the whole buffer is dropped after
                    // the selector is delivered; otherwise only the selector is removed.
                    if (theSockId.tempbuffer.Length < 5)
                    {
                        passDataReceived(theSockId.socket, theSockId.index, new byte[1] { theSockId.tempbuffer[0] }, ipStore);
                        theSockId.tempbuffer = new byte[0];
                    }
                    else
                    {
                        byte[] temparray = new byte[1];
                        Array.Copy(theSockId.tempbuffer, 0, temparray, 0, 1);
                        passDataReceived(theSockId.socket, theSockId.index, new byte[1] { theSockId.tempbuffer[0] }, ipStore);
                        Array.Copy(theSockId.tempbuffer, 1, theSockId.tempbuffer, 0, theSockId.tempbuffer.Length - 1);
                        Array.Resize(ref theSockId.tempbuffer, theSockId.tempbuffer.Length - 1);
                    }

                }

            } 

            int packetLength;

            switch (theSockId.protocol)
            {
                // Each message's length counts its header, because the message is cut from offset
                // 0; with 10 bytes held and a length of 8, the first 8 are delivered and 2 stay
                // for the next read.
                case "1":
                    {

                        packetLength = 0;

                        if (theSockId.tempbuffer.Length > 3)
                            packetLength = BitConverter.ToInt16(theSockId.tempbuffer, m_LenStart);
                        else
                        {
                            // Three or fewer bytes are delivered as they are but stay in the
                            // accumulation buffer.
                            passDataReceived(theSockId.socket, theSockId.index, theSockId.tempbuffer, ipStore);
                            theSockId.databuffer = new byte[2014];
                            WaitForData(theSockId);
                            return;
                        }

                        while (theSockId.tempbuffer.Length > 3)
                        {

                            // An incomplete message waits for more data, and a length of zero or
                            // less stops parsing with the bytes left in place.
                            if (theSockId.tempbuffer.Length < packetLength)
                                break;

                            if (packetLength <= 0)
                                break;

                            byte[] tmpArr = new byte[packetLength];
                            Array.Copy(theSockId.tempbuffer, 0, tmpArr, 0, packetLength);
                            Array.Copy(theSockId.tempbuffer, packetLength, theSockId.tempbuffer, 0, theSockId.tempbuffer.Length - packetLength);
                            Array.Resize(ref theSockId.tempbuffer, theSockId.tempbuffer.Length - packetLength);

                            passDataReceived(theSockId.socket, theSockId.index, tmpArr, ipStore);

                            if (theSockId.tempbuffer.Length > 3)
                                packetLength = BitConverter.ToInt16(theSockId.tempbuffer, m_LenStart);

                        }

                        break;
                    }
                // Lines end in CR LF. For "ab\r\ncd\r\n", "ab\r" is delivered first, then
                // "\ncd\r", and the final "\n" is left. The loop stops when the buffer starts with
                // CR or its second byte is LF.
                case "3":
                    {

                        // Find the first packet
                        packetLength = PacketFound(theSockId);
                        while (theSockId.tempbuffer.Length >= 2 && packetLength != -1 && theSockId.tempbuffer[0] != 13 && theSockId.tempbuffer[1] != 10)
                        {
                            byte[] tmpArr = new byte[packetLength];
                            Array.Copy(theSockId.tempbuffer, 0, tmpArr, 0, packetLength);
                            Array.Copy(theSockId.tempbuffer, packetLength, theSockId.tempbuffer, 0, theSockId.tempbuffer.Length - packetLength);
                            Array.Resize(ref theSockId.tempbuffer, theSockId.tempbuffer.Length - packetLength);
                            if (tmpArr.Length > 2)
                                passDataReceived(theSockId.socket, theSockId.index, tmpArr, ipStore);

                            packetLength = PacketFound(theSockId);
                        }
                        // Whatever is left, including an unfinished line, is discarded.
                        theSockId.tempbuffer = new byte[0];
                        break;
                    }
                default:
                    {
                        theSockId.tempbuffer = new byte[0];
                        break;
                    }
            }
            // A fresh buffer is used for each receive before the next is posted.
            theSockId.databuffer = new byte[1024];

            WaitForData(theSockId);

        }

        #endregion


        #region functions

        private string RemoteIP(Socket temp)
        {
            try
            {
                if (temp != null)
                {
                    return temp.RemoteEndPoint.ToString().Split(':')[0];
                }
            }
            catch { }

            return "ERROR";
        }

        /// <summary>
        /// The next accept is posted after the client is set up. ObjectDisposedException, when the
        /// listener has been closed, stops accepting, and other exceptions post a new accept.
        /// </summary>
        private void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                int index = CreateClient(asyn);

                if (index == -1)
                {
                    return;
                }

                SocketPacket socketPacket = new SocketPacket(WorkerSockets[index].socket, index);

                WaitForData(socketPacket);
                passClientConnected(index);

                m_MainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                m_MainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (Exception)
            {
                m_MainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
        }


        /// <summary>
        /// Returns the index of the LF in the first CR LF pair, or -1; "ab\r\n" gives 3, so the
        /// caller cuts "ab\r".
        /// </summary>
        private int PacketFound(SocketPacket socket)
        {

            if (socket.tempbuffer.Length < 2)
            {
                return -1;
            }


            for (int i = 0; i + 1 < socket.tempbuffer.Length; i++)
            {
                if (socket.tempbuffer[i] == 13 && socket.tempbuffer[i + 1] == 10)
                {
                    return i + 1;
                }
            }
            return -1;

        }
        #endregion
    }


}
