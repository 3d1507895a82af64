/*
 * Rate-limits outgoing chat lines and packets with a credit budget, or relays them through a
 * shared queue server. Enqueue and FromServer reformat user commands and file each line into one
 * of three queues (raw packets, ordinary lines, /ban lines), which ProcessQueueTick drains in that
 * priority, spending credits whose cost WaitTime derives from length and send history, and then
 * raising PacketReady or MessageReady. QueueTimerTick refills credits up to Maximum and drops bans
 * whose target has left. The queues and credits are shared by both timer threads and by callers
 * under one lock on _queueList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;

namespace AsgardQueueSharingSystem
{
    public class QueueSystem : IQueue
    {
        private readonly List<string> _autoBanReasons;
		private readonly List<string> _formattedCommands;
        /// <summary>
        /// Raw packets; while any are waiting, no line or ban is sent.
        /// </summary>
        private readonly Queue<byte[]> _packetQueue = new Queue<byte[]>();
        private readonly Timer _processQueue = new Timer();
        /// <summary>
        /// Ordinary lines and /ignore lines; this object is also the lock guarding all three queues
        /// and the credits.
        /// </summary>
        private readonly Queue<string> _queueList = new Queue<string>();
        /// <summary>
        /// /ban lines, sent only when both other queues are empty.
        /// </summary>
        private readonly Queue<string> _banList = new Queue<string>();
        private readonly Timer _queueTimer = new Timer();
        /// <summary>
        /// Send counter whose remainders by 2 and 3 add surcharges in WaitTime; it is reset to 0
        /// only when credits fill up while the ban list is at or below BanListThreshold.
        /// </summary>
        private long _consecutiveSends;
        /// <summary>
        /// Spending budget: each send subtracts its WaitTime cost, and QueueTimerTick adds
        /// GrowthRate per tick up to Maximum.
        /// </summary>
        private int _credits;
        /// <summary>
        /// Pending items across all three queues.
        /// </summary>
        public int QueueCount()
        {
            return _queueList.Count + _banList.Count + _packetQueue.Count;
        }
        
		/// <summary>
		/// Defaults; Main replaces them from saved settings, and on EMNet connections
		/// ProcessQueueTick overwrites four of them every tick.
		/// </summary>
		public int BaseCost = 3600;
        public int Threshold = 60;
        public int HighCost = 49;
        public int LowCost = 23;
        public int Maximum = 20500;
        public int GrowthRate = 10;
        public int BanListThreshold = 3;

        /// <summary>
        /// Set once credits reach Maximum; while set, WaitTime does not hold back a long ban list,
        /// and it clears once a cost would take credits to zero or below.
        /// </summary>
        private bool _loadQueue;

        public QueueSystem(IHost host, Main main)
        {
            // Uses the default Maximum, since Main applies saved settings after construction:
            // 20500 / 2 = 10250.
            _credits = Maximum/2;
            // Ban reasons matched exactly against the third word of a /ban line; such bans go out
            // only while the target is in the channel.
            _autoBanReasons = new List<string>
                                  {
                                      "Lockdown",
                                      "Evasion",
                                      "IpBanned",
                                      "AutoMod",
                                      "Banned",
                                      "ClanBanned",
                                      "Pingban"
                                  };

			// Only these commands, compared in lower case, have their second word treated as a
			// user name by FormatUser.
			_formattedCommands = new List<string>
			{
				"/w",
				"/whisper",
                "/ban",
				"/kick",
				"/ignore",
				"/unignore",
				"/whois",
				"/designate",
				"/where"
			};
                                  
            Instance = main;
            Host = host;
            // These timers fire on thread-pool threads. The queues are plain Queue<T>; they and the
            // credits are used from these ticks and from Enqueue under one lock on _queueList.
            _processQueue.Interval = 1;
            // Credits grow by GrowthRate every 10 ms; with the defaults, 10 per tick takes 1025
            // ticks to go from 10250 to 20500.
            _queueTimer.Interval = 10;
            _processQueue.Elapsed += ProcessQueueTick;
            _queueTimer.Elapsed += QueueTimerTick;
            _queueTimer.Start();
            _processQueue.Start();
        }

        private IHost Host { get; set; }
        private Main Instance { get; set; }

        #region IQueue Implementation

        public void Enqueue(string message)
        {
            string messageToAdd = ProcessMessage(message);
            // ProcessMessage returns null for an auto-reason ban whose target is not in the
            // channel, so such lines stop here.
            if (String.IsNullOrEmpty(messageToAdd)) return;
            // A line identical to a ban already waiting is ignored.
            lock (_queueList)
                if (_banList.Contains(messageToAdd)) return;
            // While connected, every line but /designate, /join and /rejoin goes to the server.
            // Only the master sends them; other bots drop them and receive them back through
            // FromServer.
            if (Instance.QueueClient.IsConnected && !(message.ToLower().StartsWith("/designate") || message.ToLower().StartsWith("/rejoin") || message.ToLower().StartsWith("/join")))
            {
                // The master forwards the line to the server instead of queueing it locally; a
                // non-master drops it, and lines arrive for sending through FromServer.
                if (Instance.QueueClient.Master)
                    Instance.QueueClient.SendMessage(messageToAdd);
                else
                    return;
            }
            else
            {
                // With no server link, or for /designate, /join and /rejoin, the line is queued
                // locally.
                lock (_queueList)
                if (messageToAdd.ToLower().StartsWith("/ignore") || messageToAdd.ToLower().StartsWith("/ban"))
                {
                    // Local /ban lines are not checked for duplicates here, while /ignore lines
                    // are added only if not already waiting.
                    if (message.ToLower().StartsWith("/ban"))
                        _banList.Enqueue(messageToAdd);
                    else
                    {
                        if (!_queueList.Contains(messageToAdd))
                            _queueList.Enqueue(messageToAdd);
                    }
                }
                else _queueList.Enqueue(messageToAdd);
            }
        }

        /// <summary>
        /// With a link, only the master may clear, and it does so through the server; without one,
        /// only ordinary lines are dropped, while bans and packets stay.
        /// </summary>
        public void ClearQueue()
        {
            if (Instance.QueueClient.IsConnected)
            {
                if (Instance.QueueClient.Master)
                    Instance.QueueClient.SendClearQueue();
                else
                    return;
            }
            else
                lock (_queueList)
                    _queueList.Clear();
        }

        public event QueuedMessageReadyCallback MessageReady;

        /// <summary>
        /// Packets are sent before any waiting line, as ProcessQueueTick checks this queue first.
        /// </summary>
        public void EnqueuePacket(byte[] data)
        {
            lock (_queueList)
                _packetQueue.Enqueue(data);
        }

        public event QueuedPacketReadyCallback PacketReady;

        #endregion

        #region Timers

        /// <summary>
        /// At Maximum, credits are capped and this timer stops until ProcessQueueTick sees credits
        /// below Maximum and restarts it.
        /// </summary>
        private void QueueTimerTick(object sender, EventArgs e)
        {
            lock (_queueList)
            if (_credits >= Maximum)
            {
                _loadQueue = true;
                _credits = Maximum;
                _queueTimer.Stop();
                if (_banList.Count <= BanListThreshold)
                    _consecutiveSends = 0;
            }
            else
            {
                _credits += GrowthRate;
                // While the ban list is over BanListThreshold, each tick checks the oldest ban and
                // drops it if IsInChannel says it should not be sent.
                if (_banList.Count > BanListThreshold)
                {
                    string ban = _banList.Peek();
                    string updated;
                    if (!IsInChannel(ban, out updated))
                        _banList.Dequeue();
                }
            }
        }


        // One tick at a time, so what one tick takes goes out before the next tick's.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ProcessQueueTick(object sender, EventArgs e)
        {

            if (Host.Client.Settings.connectiontype == ConnectionType.EMNet || Host.Client.Settings.connectiontype == ConnectionType.EMNet_BNLS)
            {
                // EMNet and EMNet_BNLS connections get fixed costs on every tick, overriding stored
                // settings.
                HighCost = 48;
                LowCost = 24;
                Maximum = 16725;
                BaseCost = 3425;
            }

            // Restarts the refill timer after any spend, as QueueTimerTick stops it at Maximum.
            if (_credits < Maximum) _queueTimer.Start();
            // The queues and credits are read and spent under the lock Enqueue takes; the packet or
            // line chosen is raised once the lock is left, so a handler that waits on another
            // thread (the window's) never holds up an Enqueue made there.
            byte[] packet = null;
            string line = null;
            try
            {
                lock (_queueList)
                {
                    if (_queueList.Count == 0 && _packetQueue.Count == 0 && _banList.Count == 0) return;
                    int wait;
                    // Priority order: a packet first, then an ordinary line only when no packet
                    // waits, then a ban only when both other queues are empty.
                    if (_packetQueue.Count > 0)
                    {
                        byte[] data = _packetQueue.Peek();

                        if (data != null)
                        {
                            wait = WaitTime(data.Count() + 25);
                            if (_credits - wait >= 0)
                            {
                                data = _packetQueue.Dequeue();
                                _credits -= wait;
                                _consecutiveSends++;
                                packet = data;
                                // From the first packet sent, this timer ticks every 10 ms instead
                                // of every 1 ms.
                                _processQueue.Interval = 10;
                                return;
                            }
                        }
                        else
                        {
                            // A null packet is dropped without cost.
                            _packetQueue.Dequeue();
                            return;
                        }
                    }


                    if (_queueList.Count > 0 && _packetQueue.Count == 0)
                    {
                        string message = _queueList.Peek();

                        if (!string.IsNullOrEmpty(message))
                        {
                            wait = WaitTime(message.Length);
                            if (_credits - wait >= 0)
                            {
                                message = _queueList.Dequeue();
                                // Each return inside the lock still passes through the finally
                                // below, which raises whatever was taken.
                                if (String.IsNullOrEmpty(message)) return;
                                _credits -= wait;
                                _consecutiveSends++;
                                line = message;
                                return;
                            }
                        }
                        else
                        {
                            _queueList.Dequeue();
                            return;
                        }
                    }
                    // A ban that IsInChannel rejects is dequeued without cost and without being
                    // sent.
                    if (_banList.Count > 0 && _queueList.Count == 0 && _packetQueue.Count == 0)
                    {
                        string ban = _banList.Peek();
                        if (!string.IsNullOrEmpty(ban))
                        {
                            wait = WaitTime(ban.Length);
                            if (_credits - wait >= 0)
                            {
                                ban = _banList.Dequeue();
                                string updated;
                                if (IsInChannel(ban, out updated))
                                {
                                    _credits -= wait;
                                    _consecutiveSends++;
                                    line = ban;
                                }
                            }
                        }
                        else
                        {
                            _banList.Dequeue();
                        }
                    }
                }
            }
            finally
            {
                // Raised outside the lock; at most one of packet and line is set per tick.
                if (packet != null) PacketReady(packet);
                if (line != null) MessageReady(line);
            }
        }
        #endregion

        /// <summary>
        /// Returns false for empty text, non-/ban lines, and auto-reason bans whose target is not
        /// in the channel; other bans return true. A found target is marked banned, with the ban
        /// time, and updated gets the name as the user list holds it.
        /// </summary>
        private bool IsInChannel(string message, out string updated)
        {
            updated = message;
            if (String.IsNullOrEmpty(message)) return false;
            if (!message.ToLower().StartsWith("/ban")) return false;
            var data = message.Split(" ".ToCharArray(), 3);
            // A /ban without a reason word, or with a reason not in _autoBanReasons, is always
            // sent.
            if (data.Length < 3) return true;
            if (!_autoBanReasons.Contains(data[2])) return true;
            // Names are compared after FormatUserName and lower-casing, with "*" removed from the
            // ban target.
            UserItem user = Host.Client.UserList.UsersInChannel.Find(i =>  Host.UserDatabase.FormatUserName(i.User.Name).ToLower() == 
                Host.UserDatabase.FormatUserName(data[1].Replace("*",null)).ToLower());
            if (user == null) return false;
            user.BanTime = DateTime.Now.Ticks;
            user.IsBanned = true;
            updated = message.Replace(data[1], user.User.UnformattedName);
            return true;
        }
        /// <summary>
        /// Random seeded per call, so the same seed gives the same result; the value lies from
        /// lowerNumber up to one less than higherNumber.
        /// </summary>
        public static int RandomNumber(int lowerNumber, int higherNumber, int seed)
        {
             var rnd = new Random(seed);
             return rnd.Next(lowerNumber, higherNumber);
        }
        /// <summary>
        /// Determins the wait time by the length of the string being
        /// sent
        /// </summary>
        /// <param name="length">Length of the string to be sent</param>
        /// <returns>The integer value of the wait time</returns>
        private int WaitTime(int length)
        {
            // Example with defaults: length 10 is under Threshold 60, so 3600 + 10 × 23 = 3830,
            // plus 1120 when _consecutiveSends is a multiple of 3, plus 50 to 174, capped at
            // Maximum.
            int waitTime = BaseCost;
            // Returning more than Maximum means a ban-only backlog over BanListThreshold cannot be
            // afforded until credits fill and set _loadQueue.
            if (_banList.Count > BanListThreshold && _packetQueue.Count == 0 && _queueList.Count == 0 && !_loadQueue) return Maximum + 1000;

            // Example: length 80 costs 3600 + 80 × 49 = 7520; with _consecutiveSends at 0 it gains
            // 420, 220 and the 1120 below, giving 9280 before the random part.
            if (length >= Threshold)
            {
                waitTime += (length*HighCost);
                if (_consecutiveSends%2 == 0)
                    waitTime += 420;
                if (_consecutiveSends%3 == 0)
                    waitTime += 220;
            }
            else waitTime += (length*LowCost);
            if (_consecutiveSends%3 == 0)
                waitTime += 1120;
            // The seed mixes length, send count and credits, so a repeated send state gives a
            // repeated jitter.
            waitTime += RandomNumber(50, 175, (length + (int) _consecutiveSends + _credits));
            // Capping at Maximum keeps any single item affordable once credits are full.
            if (waitTime >= Maximum)
                waitTime = Maximum;
            // Clears _loadQueue when this cost would empty the budget, so a long ban list is held
            // back again afterwards.
            if ((_credits - waitTime) <= 0)
                _loadQueue = false;
            return waitTime;
        }
        /// <summary>
        /// Cleans up the string format and returns the properly formatted string
        /// For user commands it reformats the user name and adds * for WC3 clients
        /// where needed.
        /// </summary>
        /// <param name="message">Messasge to process</param>
        /// <returns>Returns a formatted string</returns>
        private string ProcessMessage(string message)
        {
            // Plain chat text passes through unchanged.
            if (!message.StartsWith("/")) return message;

            // Splits into at most three parts: command, target name, and the rest, so "/w Foo
            // hello there" gives "/w", "Foo" and "hello there".
            var data = message.Split(" ".ToCharArray(), 3);
            return data.Length <= 1 ? message : (_formattedCommands.Contains(data[0].ToLower()) ? FormatUser(data) : message);
        }

        /// <summary>
        /// Rebuilds "command name rest" with the name formatted for the connection; for auto-reason
        /// bans it also marks the in-channel target banned, or returns null when the target is
        /// absent, which drops the line.
        /// </summary>
        private string FormatUser(string[] data)
        {
            var starPrefix = "";
            if(data[1].Contains("*"))
                data[1] = data[1].Replace("*", null);
            
            // The name is formatted with any "*" removed, so a "*" prefix is added back only below
            // where needed.
            string username = Host.UserDatabase.FormatUserName(data[1]);
            // Because of the != test, this is true for every connection type except EMNet.
            if (Host.Client.Settings.connectiontype != ConnectionType.EMNet ||
				Host.Client.Settings.connectiontype == ConnectionType.EMNet_BNLS)
            {
                // WAR3 and W3XP clients get "*" before the formatted name.
                if (Host.Client.Settings.client == BattleNetGame.WAR3 ||
                    Host.Client.Settings.client == BattleNetGame.W3XP)
                    starPrefix = "*";
            }
			if(data.Length > 2)
			{
                // Matches on the formatted name, lower-cased on both sides.
                if (data[0].ToLower() == "/ban" && _autoBanReasons.Contains(data[2]))
                {
                    UserItem user = Host.Client.UserList.UsersInChannel.Find(i => Host.UserDatabase.FormatUserName(i.User.Name).ToLower() == username.ToLower());
                    if (user == null) return null;
                    user.IsBanned = true;
                    user.BanTime = DateTime.Now.Ticks;
                }
			}

			// EMNet and EMNet_BNLS connections send the name lower-cased, without "*" and without the
			// database's primary tag.
			if(Host.Client.Settings.connectiontype == ConnectionType.EMNet ||
				Host.Client.Settings.connectiontype == ConnectionType.EMNet_BNLS)
			{
				var reformattedusername = data[1].Replace("*", string.Empty);
				reformattedusername = reformattedusername.ToLower();
				// The primary tag is removed wherever it occurs in the lower-cased name.
				if(!string.IsNullOrEmpty(Host.UserDatabase.DBTagPrimary.ToLower()))
					reformattedusername = reformattedusername.Replace(Host.UserDatabase.DBTagPrimary.ToLower(), string.Empty);
				
                // With only two parts, the line still ends in a space after the name.
                return data[0] + " " + reformattedusername + " " + ((data.Length > 2) ? data[2] : "");
			}
			return data[0] + " " + starPrefix + Host.UserDatabase.FormatUserName(data[1]) + " " + ((data.Length > 2) ? data[2] : "");
		}

        /// <summary>
        /// Takes lines relayed by the queue server and queues them locally; unlike Enqueue,
        /// duplicate /ban lines are dropped as well as duplicate /ignore lines.
        /// </summary>
        internal void FromServer(string message)
        {
            string realmessage = ProcessMessage(message);
            if (String.IsNullOrEmpty(realmessage)) return;
            lock (_queueList)
            if (realmessage.ToLower().StartsWith("/ignore") || realmessage.ToLower().StartsWith("/ban"))
            {
                if (realmessage.ToLower().StartsWith("/ban"))
                {
                    if (!_banList.Contains(realmessage))
                        _banList.Enqueue(realmessage);
                }
                else
                {
                    if (!_queueList.Contains(realmessage))
                        _queueList.Enqueue(realmessage);
                }
            }
            else _queueList.Enqueue(realmessage);
        }

        /// <summary>
        /// Stops both timers when the plugin unloads.
        /// </summary>
        internal void Stop()
        {
            _processQueue.Stop();
            _queueTimer.Stop();
        }

        /// <summary>
        /// Drops waiting lines and bans, but not packets.
        /// </summary>
        internal void Cq()
        {
            lock (_queueList)
            {
                _queueList.Clear();
                _banList.Clear();
            }
        }
    }
}
