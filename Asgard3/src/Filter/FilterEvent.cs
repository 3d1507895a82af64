using Asgard3.Core.BattleNetClient;
using System;
using Asgard3.Classes;

namespace Asgard3.Filter
{
    /// <summary>
    /// A single FilterEvent which can Enqueue into our filter queue
    /// </summary>
    public class FilterEvent
    {
        /// <summary>
        /// The user who fired this event
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// User object
        /// </summary>
        public UserItem Item { get; set; }

        /// <summary>
        /// The event ID which we are using to filter
        /// </summary>
        public BattleNetChatEventID Event { get; set; }

        /// <summary>
        /// The time stamp when this event was fired
        /// </summary>
        private DateTime EventTime { get; set; }

        /// <summary>
        /// Checks to see if this event is ready fo processing.
        /// checks time since firing
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Operators are never held back; their events count as ready as soon as they are
                // queued.
                if (Item.User.IsOperator)
                    return true;
                // Any other user waits at least 2000 ms from creation so a flags update can arrive
                // before the join is handled.
                var diff = System.TimeSpan.FromTicks(DateTime.Now.Ticks - EventTime.Ticks).TotalMilliseconds;
                return (diff >= 2000);
            }
        }

        /// <summary>
        /// Default constructor for a filter event. Every event has a time stamp, id, and user
        /// </summary>
        /// <param name="evt"></param>
        public FilterEvent(BattleNetChatEventID evt, UserItem item)
        {
            // The timestamp is set once here and drives IsReady; nothing else in this class
            // changes it.
            EventTime = DateTime.Now;
            Event = evt;
            Item = item;
            // The unformatted name is the key FilterQueue uses to match a user's events to each
            // other.
            UserId = item.User.UnformattedName;
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public virtual void Process(Bot bot)
        {
        }
    }

    /// <summary>
    /// Specialized FilterEvent derived from its parent. This handles flags changes for a user.
    /// </summary>
    public class FilterEventFlags : FilterEvent
    {
        /// <summary>
        /// Default constructor for a filter special event. Every event has a time stamp, id, and
        /// user
        /// </summary>
        /// <param name="item"></param>
        public FilterEventFlags(UserItem item) : base(BattleNetChatEventID.UserFlags, item)
        {
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public override void Process(Bot bot)
        {
            // The queue can change a flags event's Event to a join when it replaces a pending
            // join, so one event may reach either handler.
            if (Event == BattleNetChatEventID.UserFlags)
                bot.HandleFlags(Item);
            else
                bot.HandleJoin(Item);
        }
    }

    /// <summary>
    /// Specialized FilterEvent derived from its parent. This handles talk events for a user.
    /// </summary>
    public class FilterEventTalk : FilterEvent
    {
        /// <summary>
        /// Message of talk event
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Is the talk item filtered
        /// </summary>
        public bool IsFiltered { get; set; }

        /// <summary>
        /// Default constructor for a filter special event. Every event has a time stamp, id, and
        /// user
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isFiltered"></param>
        /// <param name="message"></param>
        public FilterEventTalk(UserItem item, string message, bool isFiltered) : base(BattleNetChatEventID.Talk, item)
        {
            Message = message;
            IsFiltered = isFiltered;
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public override void Process(Bot bot)
        {
            // The filtered flag decided when the event was created is passed on unchanged.
            bot.HandleTalk(Item, Message, IsFiltered);
        }
    }

    /// <summary>
    /// Specialized FilterEvent derived from its parent. This handles joining events for a user.
    /// </summary>
    public class FilterEventJoin : FilterEvent
    {
        /// <summary>
        /// Default constructor for a filter special event. Every event has a time stamp, id, and
        /// user
        /// </summary>
        /// <param name="item"></param>
        public FilterEventJoin(UserItem item) : base(BattleNetChatEventID.Join, item)
        {
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public override void Process(Bot bot)
        {
            // A join only reaches this once IsReady is true, or when the queue is flushed after a
            // channel switch.
            bot.HandleJoin(Item);
        }
    }

    /// <summary>
    /// Specialized FilterEvent derived from its parent. This handles leave events for a user.
    /// </summary>
    public class FilterEventLeave : FilterEvent
    {
        /// <summary>
        /// Default constructor for a filter special event. Every event has a time stamp, id, and
        /// user
        /// </summary>
        /// <param name="item"></param>
        public FilterEventLeave(UserItem item) : base(BattleNetChatEventID.Leave, item)
        {
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public override void Process(Bot bot)
        {
            // A leave is handled right away when no join for the same user is still pending.
            bot.HandleLeave(Item);
        }
    }

    /// <summary>
    /// Specialized FilterEvent derived from its parent. This handles emote events for a user.
    /// </summary>
    public class FilterEventEmote : FilterEvent
    {
        /// <summary>
        /// Message of our event
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Is the emote filtered
        /// </summary>
        public bool IsFiltered { get; set; }

        /// <summary>
        /// Default constructor for a filter special event. Every event has a time stamp, id, and
        /// user
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isFiltered"></param>
        /// <param name="message"></param>
        public FilterEventEmote(UserItem item, string message, bool isFiltered) : base(BattleNetChatEventID.Emote, item)
        {
            Message = message;
            IsFiltered = isFiltered;
        }

        /// <summary>
        /// This object is overridable because each class will have its own unique processing
        /// capability. One thing may need to finish processing before the other or process at the
        /// same time - pass an object into here with data how to handle it via the overriden
        /// method.
        /// </summary>
        /// <param name="bot"></param>
        public override void Process(Bot bot)
        {
            // Like talk, the emote carries its message and filtered flag through to the bot
            // unchanged.
            bot.HandleEmote(Item, Message, IsFiltered);
        }
    }
}
