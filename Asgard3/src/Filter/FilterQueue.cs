using Asgard3.Core.BattleNetClient;
using System.Collections.Generic;
using Asgard3.Classes;
using System.Timers;

namespace Asgard3.Filter
{
    /// <summary>
    /// Queue object for our user queue events
    /// </summary>
    public class FilterQueue
    {
        #region Constructors
        /// <summary>
        /// Constructor for our filter queue, used for users joining and leaving
        /// </summary>
        /// <param name="bot"></param>
        public FilterQueue(Bot bot)
        {
            Instance = bot;
            // The timer runs every 100 ms while events are pending and stops itself once the list
            // is empty.
            _queueTimer.Interval = 100;
            _queueTimer.Elapsed += QueueTimerElapsed;
        }
        #endregion

        #region Main Methods
        /// <summary>
        /// Method which will handle our queue event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueueTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The pass runs under the lock Enqueue and SwitchedChannels take, so a tick that
            // comes while the previous pass is still running waits for it, and no other thread
            // changes the list during a pass. The empty list stops the timer under the same lock,
            // so an event added meanwhile never waits behind a stopped timer.
            lock (_list)
            {
                if (_list.Count == 0)
                {
                    _queueTimer.Stop();
                    return;
                }
                if (_isProcessing == false)
                    Process();
            }
        }

        /// <summary>
        /// Process method will determine if the event is ready to be processed and will execute
        /// the necessary processing steps to be sure its all good.
        /// </summary>
        private void Process()
        {
            if (_list.Count == 0)
                return;
            _isProcessing = true;
            // Only joins whose delay has passed are picked; other events wait behind their user's
            // join.
            var newevts = _list.FindAll(evt => evt.Event == BattleNetChatEventID.Join && evt.IsReady);
            if (newevts.Count > 0)
            {
                for (var i = 0; i < newevts.Count; i++)
                {
                    var evt = newevts[i];
                    Process(evt);
                }
            }
            _isProcessing = false;
        }

        /// <summary>
        /// Process the next item in our queue
        /// </summary>
        /// <param name="fe"></param>
        private void Process(FilterEvent fe)
        {
            // check if it is a join
            if (fe.Event == BattleNetChatEventID.Join)
            {
                // Every event held for this user is processed, the join first and the others in
                // list order, and then removed. A flags update that replaced the held join was
                // queued after the events held behind that join, so the join is moved to the front.
                var evts = _list.FindAll(evt => evt.UserId == fe.UserId);
                evts.Remove(fe);
                evts.Insert(0, fe);
                for (var i = 0; i < evts.Count; i++)
                {
                    var evt = evts[i];
                    evt.Process(Instance); // process
                    _list.Remove(evt); // remove the event
                }
            }
            else
            {
                fe.Process(Instance);
            }
        }
        #endregion

        /// <summary>
        /// Done switching channels, handle any leftover items in the queue
        /// </summary>
        public void SwitchedChannels()
        {
            // Pending joins and leaves from the old channel are dropped; the rest are handled once
            // and then cleared.
            lock (_list)
            {
                _list.RemoveAll(evt => evt.Event == BattleNetChatEventID.Join || evt.Event == BattleNetChatEventID.Leave);
                foreach (var evt in _list)
                    evt.Process(Instance);
                _list.Clear();
            }
        }

        #region Main Queue Item Handling

        /// <summary>
        /// Bot instance this queue item is tied to.
        /// </summary>
        public Bot Instance { get; set; }

        /// <summary>
        /// Timer element which will assist us in moving our queue along
        /// </summary>
        private readonly Timer _queueTimer = new Timer();

        /// <summary>
        /// List of filter events we have
        /// </summary>
        private readonly List<FilterEvent> _list = new List<FilterEvent>();

        /// <summary>
        /// Get the current count of filter events we have
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// The last filter element which was processed
        /// </summary>
        private FilterEvent _lastevent;

        /// <summary>
        /// Check to see if we are processing or not
        /// </summary>
        private bool _isProcessing;

        /// <summary>
        /// Main Enqueue method which through our object from another thread.
        /// </summary>
        /// <param name="fe"></param>
        public void Enqueue(FilterEvent fe)
        {
            // The whole add runs under the lock the timer's pass takes, so the held events it
            // looks at cannot change under it.
            lock (_list)
            {
                // do not process the last event again
                if (_lastevent != null && _lastevent == fe)
                    return;
                // Only the most recent instance is remembered, so only the same object queued twice in
                // a row is skipped.
                _lastevent = fe;
                // check for a user leaving the room
                if (fe.Event == BattleNetChatEventID.Leave)
                {
                    // check to see if the user still has an event in the bottom which needs to be handled
                    var evts = _list.FindAll(evt => evt.Event == BattleNetChatEventID.Join && fe.UserId == evt.UserId);
                    if (evts.Count > 0) // if so remove them from our list
                    {
                        // A user who leaves while their join is still held loses all held events and
                        // none are processed, not even the leave.
                        _list.RemoveAll(evt => evt.UserId == fe.UserId);
                        return;
                    }
                }
                // handle non user join events
                if (fe.Event != BattleNetChatEventID.Join)
                {
                    var evts = _list.FindAll(evt => evt.Event == BattleNetChatEventID.Join && fe.UserId == evt.UserId);
                    if (evts.Count == 0)
                    {
                        // With no held join for this user, the event is handled right away instead of
                        // being queued.
                        fe.Process(Instance); // assume we have flags processed and can clear out the others
                        return;
                    }
                    if (fe.Event == BattleNetChatEventID.UserFlags)
                    {
                        // A flags update becomes the user's join and replaces the held one, so
                        // HandleFlags runs rather than HandleJoin.
                        fe.Event = BattleNetChatEventID.Join;
                        _list.RemoveAll(item => item.UserId == fe.UserId && item.Event == BattleNetChatEventID.Join);
                    }
                }
                // Enqueue restarts the timer, which stops itself when the list drains.
                _list.Add(fe); // add to queue
                if (_queueTimer.Enabled == false) // if our queue is not enabled start the timer
                    _queueTimer.Start();
            }
        }
        #endregion
    }
}
