/*
 * Integer codes for packet kinds, from keep-alive to max-connections notice.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Timer = System.Timers.Timer;

namespace AsgardQueueSharingSystem
{
    public class SocketClient : IDisposable
    {
        #region EventHandlers

        #region Delegates

        public delegate void HandleDataReceived(Socket sck, byte[] data);

        public delegate void HandleDisconnected(Socket sock);

        public delegate void HandleConnected(Socket sock);

        public delegate void HandleSocketInformation(string message);

        public delegate void HandleSocketException(SocketException ex);

        public delegate void HandleException(Exception ex);

        public delegate void HandleTimerElapsed();

        #endregion

        public event HandleDataReceived EventDataReceived;
        public event HandleConnected EventClientConnected;
        public event HandleDisconnected EventClientDisconnected;
        public event HandleSocketInformation EventSocketInformation;
        public event HandleSocketException EventSocketError;
        public event HandleException EventError;
        public event HandleTimerElapsed EventTimerElapsed;

        #endregion

        #region Methods

        /// <summary>
        /// Replaced on each Connect; the callbacks read this property rather than the socket passed
        /// as async state.
        /// </summary>
        public Socket Sck { get; set; }

        private void PassSocketException(SocketException se)
        {
            if (EventSocketError != null)
                EventSocketError(se);
        }

        private void PassError(Exception ex)
        {
            if (EventError != null)
                EventError(ex);
        }

        private void PassSocketInformation(string message)
        {
            if (EventSocketInformation != null)
                EventSocketInformation(message);
        }

        private void PassSocketInformation(string format, params object[] args)
        {
            if (EventSocketInformation != null)
                EventSocketInformation(string.Format(format, args));
        }

        private void PassDisconnected(Socket sock)
        {
            // Drops any disconnect report within 400 ms of the previous one, so the several
            // failure paths hit by one broken link raise a single event; _lastDisconnected starts
            // at DateTime.MinValue, so the first report passes.
            if (TimeSpan.FromTicks(DateTime.Now.Ticks - _lastDisconnected.Ticks).TotalMilliseconds < 400) return;
            _lastDisconnected = DateTime.Now;
            if (EventClientDisconnected != null)
                EventClientDisconnected(sock);
        }

        private void PassDataReceived(Socket sock, byte[] data)
        {
            if (EventDataReceived != null)
                EventDataReceived(sock, data);
        }

        private void PassTimerElapsed()
        {
            if (EventTimerElapsed != null)
                EventTimerElapsed();
        }

        private void PassConnected(Socket sock)
        {
            if (EventClientConnected != null)
                EventClientConnected(sock);
        }

        #endregion

        #region Variables

        private readonly AsyncCallback _socketConnected;

        private readonly AsyncCallback _socketDataArrival;

        /// <summary>
        /// Target of a single BeginReceive; WaitForData allocates a fresh one before each receive.
        /// </summary>
        private byte[] _buffer = new byte[512];

        private Thread _thread;

        /// <summary>
        /// Bytes received but not yet handed out as complete packets; carries a partial packet from
        /// one callback to the next.
        /// </summary>
        private byte[] _tempBuffer = new byte[0];

        /// <summary>
        /// Offset of the 16-bit length field inside each packet; a negative value makes every
        /// length read fail, so the stream is rejected.
        /// </summary>
        public int LenStart { get; set; }
        private readonly Timer _timer = new Timer();
        private DateTime _lastDisconnected;

        #endregion

        #region Constructors

        public SocketClient()
        {
            _timer.Elapsed += TimerElapsed;
            _socketConnected = SocketConnected;
            _socketDataArrival = SocketDataArrival;
        }

        #endregion

        #region SocketHandling

        #region Connect & Disconnect

        public void Connect(string server, int port)
        {
            try
            {
                // ResolveIp returns null when the host has no IPv4 address; the next line then
                // throws, which lands in the general catch.
                var ip = ResolveIp(server);
                Sck = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Bytes of a packet the last link dropped halfway are not part of the new stream.
                _tempBuffer = new byte[0];
                Sck.BeginConnect(ip, port, _socketConnected, Sck);
            }
            catch (SocketException se)
            {
                PassDisconnected(Sck);

                PassSocketException(se);
            }
            catch (Exception ex)
            {
                PassDisconnected(Sck);
                PassError(ex);
            }
        }

        private void StartTimerThread()
        {
            _thread = new Thread(StartTimer);
            _thread.Start();
        }

        private void StartTimer()
        {
            // System.Timers.Timer repeats by default, so EventTimerElapsed fires every 10 seconds
            // on a thread-pool thread until Disconnect stops it.
            _timer.Interval = 10000;
            _timer.Enabled = true;
            _timer.Start();
        }

        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            PassTimerElapsed();
        }

        public void Disconnect()
        {
            // The socket is closed before the disconnect event is raised, so handlers get an
            // already closed socket.
            Close();

            PassDisconnected(Sck);
            if (Sck != null && Sck.Connected) Sck.Disconnect(false);
            _timer.Stop();
        }

        public void Close()
        {
            Sck.Close();
        }

        #endregion

        #region Callbacks

        private void SocketConnected(IAsyncResult asyn)
        {
            try
            {
                // Only SocketException is caught; if EndConnect throws, no timer or receive is
                // started.
                Sck.EndConnect(asyn);
            }
            catch (SocketException se)
            {
                PassDisconnected(Sck);
                PassSocketException(se);
                return;
            }
            StartTimer();
            PassConnected(Sck);
            WaitForData();
        }

        private void WaitForData()
        {
            _buffer = new byte[512];
            try
            {
                Sck.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, _socketDataArrival, Sck);
            }
            catch (SocketException e)
            {
                PassDisconnected(Sck);
                PassSocketException(e);
            }
            catch (Exception e)
            {
                PassDisconnected(Sck);
                PassError(e);
            }
        }


        private void SocketDataArrival(IAsyncResult asyn)
        {
            int received = 0;
            try
            {
                received = Sck.EndReceive(asyn);
            }
            catch (SocketException se)
            {
                PassDisconnected(Sck);
                PassSocketException(se);
                return;
            }
            catch (Exception ex)
            {
                // Unlike the SocketException path this does not return; received stays 0, so the
                // check below reports the disconnect again, which the 400 ms guard suppresses.
                PassDisconnected(Sck);
                PassError(ex);
            }
            //Any Data Received?
            if (received == 0)
            {
                // EndReceive returning zero means the peer closed the connection; no further
                // receive is started.
                PassDisconnected(Sck);
                return;
            }

            // Appends the new bytes after any leftover partial packet: 5 leftover bytes plus 12
            // received give a 17-byte buffer with the new data at offset 5.
            int offset = _tempBuffer.Length;

            Array.Resize(ref _tempBuffer, _tempBuffer.Length + received);
            Array.Copy(_buffer, 0, _tempBuffer, offset, received);

            int packetLen = 0;
            if (_tempBuffer.Length > 3) packetLen = ReadPacketLength();
            else
            {
                // With three bytes or fewer no length is read; the data event gets the whole
                // accumulated buffer, which stays in _tempBuffer ahead of the next receive.
                PassDataReceived(Sck, _tempBuffer);
                _buffer = new byte[512];
                WaitForData();
                return;
            }

            // A negative value means LenStart is negative or the length field holds zero or less,
            // so the stream cannot be split into packets.
            if (packetLen < 0)
            {
                RejectStream();
                return;
            }

            // The length counts the whole packet from its first byte, header included. With 20
            // buffered bytes and packetLen 12, bytes 0 to 11 go out, the other 8 move to the front
            // and the next length is read; if it is 16, the loop ends and waits for more data.
            // packetLen 0 means the length field has not fully arrived.
            while (_tempBuffer.Length > 3 && (_tempBuffer.Length >= packetLen && packetLen > 0))
            {
                var buf = new byte[packetLen];
                Array.Copy(_tempBuffer, 0, buf, 0, packetLen);

                Array.Copy(_tempBuffer, packetLen, _tempBuffer, 0, _tempBuffer.Length - packetLen);

                Array.Resize(ref _tempBuffer, _tempBuffer.Length - packetLen);

                PassDataReceived(Sck, buf);

                // With three or fewer bytes left, packetLen keeps its old value, but the length
                // check in the loop condition stops the loop.
                if (_tempBuffer.Length > 3) packetLen = ReadPacketLength();

                if (packetLen < 0)
                {
                    RejectStream();
                    return;
                }
            }
            WaitForData();
        }

        /// <summary>
        /// Returns -1 for an unusable length, 0 when the two bytes at LenStart have not both
        /// arrived, otherwise the length. BitConverter reads in machine byte order, so on
        /// little-endian hosts 0x0C 0x00 gives 12; values above 32767 read as negative and are
        /// rejected.
        /// </summary>
        private int ReadPacketLength()
        {
            if (LenStart < 0) return -1;
            if (_tempBuffer.Length - 2 < LenStart) return 0;
            int len = BitConverter.ToInt16(_tempBuffer, LenStart);
            return len > 0 ? len : -1;
        }

        /// <summary>
        /// Throws away the buffered bytes, reports a ProtocolViolationException and disconnects
        /// without starting another receive.
        /// </summary>
        private void RejectStream()
        {
            _tempBuffer = new byte[0];
            PassError(new ProtocolViolationException("Invalid packet length."));
            Disconnect();
        }

        #endregion

        private IPAddress ResolveIp(string server)
        {
            // Keeps IPv4 entries only and takes the first, or null when there is none; the chosen
            // address is rebuilt from its bytes.
            return
                Dns.GetHostEntry(server)
                    .AddressList.Where(ipr => ipr.AddressFamily == AddressFamily.InterNetwork)
                    .Select(ipr => new IPAddress(ipr.GetAddressBytes()))
                    .FirstOrDefault();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Unhooks the timer handler, then releases the timer and closes the socket.
            _timer.Elapsed -= TimerElapsed;
            _timer.Dispose();
            if (Sck != null) Sck.Close();
        }

        #endregion
    }
}
