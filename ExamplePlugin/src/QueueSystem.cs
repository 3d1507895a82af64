/*
 * Spaces outgoing chat messages: Enqueue adds a message unless an identical one is already
 * waiting, and a 1 ms timer repeatedly asks whether the required gap since the last send has
 * passed before raising MessageReady with the head of the list. The timer runs only while messages
 * wait; Enqueue starts it and a tick that finds the list empty stops it. Packets skip the queue
 * and are raised at once through PacketReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MBNCSUtil;
using System.Timers;
using Asgard3.Core.BattleNetClient;

namespace ExamplePlugin
{
    public class QueueSystem : IQueue
    {
        private long LastSend;
        private long WaitTime;

        /// <summary>
        /// Reading this has side effects: when it returns true it records now as the last send and
        /// sets the next wait to 4000 ms, or 8000 ms if the head message, the one about to be sent,
        /// is over 60 characters. Sending a 70-character line therefore holds the next one back for
        /// 8 s. Both fields start at zero, so the first check passes.
        /// </summary>
        private bool CanSend
        {
            get
            {
                TimeSpan t = TimeSpan.FromTicks(DateTime.Now.Ticks - LastSend);
                if (t.TotalMilliseconds > WaitTime)
                {
                    LastSend = DateTime.Now.Ticks;
                    WaitTime = 4000;
                    if (QueueList.Count > 0 && QueueList[0].Length > 60)
                    { WaitTime = 8000; }
                    return true;
                }
                return false;
            }
        }

        private Timer QueueTimer = new Timer();
        private List<String> QueueList = new List<string>();

        public QueueSystem()
        {
            // Polls every millisecond; the actual send rate is limited by CanSend.
            QueueTimer.Interval = 1;
            QueueTimer.Elapsed += new ElapsedEventHandler(QueueTimer_Tick);
        }
        public int QueueCount()
        {
            return this.QueueList.Count;
        }
        private void QueueTimer_Tick(object sender, EventArgs e)
        {
            // The ticks come on pool threads and may overlap, so one at a time takes the head; it is
            // raised once the lock is left, so a handler that waits on the window's thread never
            // holds up an Enqueue made there.
            string ready = null;
            lock (QueueList)
            if (QueueList.Count > 0)
            {
                if (CanSend)
                {
                    ready = QueueList[0];
                    QueueList.RemoveAt(0);
                }
            }
            else
            {
                QueueTimer.Stop();
            }
            if (ready != null)
                MessageReady(ready);
        }

        public void Enqueue(string message)
        {
            lock (QueueList)
            {
                // A duplicate of a message still waiting is dropped without notice.
                if (QueueList.Contains(message)) { return; }
                if (!QueueTimer.Enabled)
                { QueueTimer.Start(); }
                QueueList.Add(message);
            }
        }

        public void ClearQueue()
        {
            lock (QueueList)
                QueueList.Clear();
        }

        public event QueuedMessageReadyCallback MessageReady;

        public void EnqueuePacket(byte[] data)
        {
            // Raised immediately, with no delay and no duplicate check.
            PacketReady(data);
        }


        public event QueuedPacketReadyCallback PacketReady;
    }
}
