/*
 * Paces outgoing messages with a time budget in milliseconds. QueueTimer adds 10 to _queueTime on
 * each 10 ms tick, up to a cap of 16000. ProcessQueueTick runs every 1 ms and sends the head
 * message only when its WaitTime cost fits the budget, then subtracts that cost and raises
 * MessageReady. Enqueue drops any text that is already waiting. Packets skip the budget entirely.
 * Stop halts both timers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace SimpleQueueSystem
{
    public class QueueSystem : IQueue
    {
        private IHost _host;
        public int QueueCount()
        {
            return QueueList.Count;
        }

        private readonly Queue<string> QueueList = new Queue<string>();
        private readonly Timer ProcessQueue = new Timer();
        private readonly Timer QueueTimer = new Timer();
        /// <summary>
        /// Starting at 4500 lets one short message (cost 3800) go out at once. That leaves 700, so
        /// the next short one waits for 310 refill ticks.
        /// </summary>
        private int _queueTime = 4500;

        public QueueSystem(IHost host)
        {
            _host = host;
            ProcessQueue.Interval = 1;
            QueueTimer.Interval = 10;
            ProcessQueue.Elapsed += ProcessQueueTick;
            QueueTimer.Elapsed += QueueTimerTick;
            QueueTimer.Start();
            ProcessQueue.Start();
        }

        /// <summary>
        /// Synchronized locks the instance, the same lock ProcessQueueTick takes, so refill and
        /// spending never change _queueTime at the same moment.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void QueueTimerTick(object sender, System.EventArgs e)
        {
            // The refill timer stops once the budget is full, and ProcessQueueTick restarts it
            // when spending drops the budget below the cap.
            if (_queueTime >= 16000)
            {
                _queueTime = 16000;
                QueueTimer.Stop();
                return;
            }
            _queueTime += 10;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ProcessQueueTick(object sender, System.EventArgs e)
        {
            if (_queueTime < 16000)
            {
                QueueTimer.Start();
            }
            // The ticks come on pool threads and may overlap, so one at a time (and with the refill)
            // takes the head; it is raised once the lock on the list is left, so a handler that waits
            // on the window's thread never holds up an Enqueue made there.
            string ready = null;
            lock (QueueList)
            {
                if (QueueList.Count == 0)
                    return;
                string msg = QueueList.Peek();
                int cost = WaitTime(msg);
                // A head that does not fit stays in place and holds back everything behind it, so
                // order is kept. For example, a 70-character head costing 7000 waits until the
                // budget reaches 7000.
                if (_queueTime - cost >= 0)
                {
                    msg = QueueList.Dequeue();
                    _queueTime -= cost;
                    ready = msg;
                }
            }
            if (ready != null)
                MessageReady(ready);
        }

        /// <summary>
        /// Costs by length are: up to 30 characters 3800, 31–60 4100, 61–90 7000, 91–120 8500,
        /// 121–179 9000, and 180 or more 10000. A 45-character message costs 4100. The largest cost
        /// stays below the 16000 cap, so every message eventually fits.
        /// </summary>
        private int WaitTime(string message)
        {
            if (message.Length < 31)
            {
                return 3800;
            }
            if (message.Length < 61 && message.Length > 30)
            {
                return 4100;
            }
            if (message.Length < 91 && message.Length > 60)
            {
                return 7000;
            }
            if (message.Length < 121 && message.Length > 90)
            {
                return 8500;
            }
            if (message.Length < 180 && message.Length > 120)
            {
                return 9000;
            }
            return 10000;
        }

        public void Enqueue(string message)
        {
            lock (QueueList)
            {
                // Contains scans the whole queue, so identical text is refused only while a copy
                // is still waiting. Once that copy is sent, the same text can be queued again.
                if (QueueList.Contains(message))
                    return;
                QueueList.Enqueue(message);
            }
        }

        public void ClearQueue()
        {
            // Only pending messages are discarded. The time budget keeps its current value.
            lock (QueueList)
                QueueList.Clear();
        }

        public event QueuedMessageReadyCallback MessageReady;

        /// <summary>
        /// Stops both timers when the plugin unloads.
        /// </summary>
        internal void Stop()
        {
            ProcessQueue.Stop();
            QueueTimer.Stop();
        }

        public void EnqueuePacket(byte[] data)
        {
            // The packet is raised at once on the caller's thread, with no budget or delay.
            PacketReady(data);
        }

        public event QueuedPacketReadyCallback PacketReady;


}
}
