/*
 * Per-user channel state for moderation, serialised as XML under a Users element with one User
 * element each. UserItem keeps timing data as DateTime.Now ticks, where 0 means never. BanUser
 * uses that timing to rate-limit bans and skip operators and representatives. It marks the user
 * filtered and banned and returns the /ban command text for the caller to send. LockFilterStatus
 * can pin the filtered flag, after which the IsFiltered setter has no effect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Asgard3.Core.BattleNetClient
{
    public class UserItemList
    {
        private List<UserItem> _list = new List<UserItem>();
        private readonly object _lockList = new object();

        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserItem> Items
        {
            get
            {
                return _list;
            }
            // Only replacing the list is locked; the getter hands out the live list, not a copy.
            set
            {
                lock (_lockList)
                {
                    _list = value;
                }
            }
        }
    }

    [Serializable]
    public class UserItem
    {
        public BattleNetFormatUser User;

        public DateTime LastTalk { get; set; }

        /// <summary>
        /// String form for serialisation, written in the round-trip "o" format and parsed back into
        /// LastTalk.
        /// </summary>
        public String LastTalkCount
        {
            get { return LastTalk.ToString("o"); }
            set { LastTalk = DateTime.Parse(value); }
        }

        public long Join1;
        public long BanTime;
        public long LastFlagUpdate;
        public int Infractions { get; set; }
        public bool InChannel;

        private bool _isFiltered;

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set 
            {
                // Once LockFilterStatus has run, assignments are ignored, and nothing in this
                // class unlocks it.
                if (!_isFilterLocked)
                {
                    _isFiltered = value;
                }
            }
        }

        private bool _isFilterLocked;

        public void LockFilterStatus(bool status)
        {
            _isFilterLocked = true;
            // Writes the field directly, bypassing the setter's lock check.
            _isFiltered = status;
        }

        public bool IsBanned { get; set; } // this user is banned from the channel.
        public string BanReason { get; set; }

        public string LastMessage { get; set; }
        public DateTime LastMessageTime { get; set; }
        public int LastMessageCount;
        public TimeSpan LastMessageTimeSpanFromNow
        {
            get
            {
                // When LastMessageTime is unset, this measures from DateTime's minimum and gives a
                // very large span.
                return TimeSpan.FromTicks(DateTime.Now.Ticks - LastMessageTime.Ticks);
            }
        }

        public bool IsIdle;

        public int FilterId { get; set; }

        public bool ExceedsBanTime(int milliseconds)
        {
            // A value of 0 means never banned, so a ban is allowed. For example, a ban 500 ms ago
            // with a 750 ms limit gives false.
            if (BanTime == 0)
                return true;
            var time = TimeSpan.FromTicks(DateTime.Now.Ticks - BanTime);
            return time.TotalMilliseconds > milliseconds;
        }

        public bool ExceedsFlagUpdateTime(int milliseconds)
        {
            if (LastFlagUpdate == 0)
                return true;
            var time = TimeSpan.FromTicks(DateTime.Now.Ticks - LastFlagUpdate);
            return time.TotalMilliseconds > milliseconds;
        }

        public UserItem(BattleNetFormatUser user)
        {
            User = user;
            InChannel = true;
            IsIdle = false;
            _isFilterLocked = false;

        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; it leaves User null, so ToString and
        /// BanUser need User set afterwards.
        /// </summary>
        public UserItem()
        {
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(User.Name);
            sb.Append(",");
            sb.Append(Infractions);
            sb.Append(",");
            sb.Append(User.Ping);
            sb.Append(",");
            sb.Append(User.Flags);
            sb.Append(",");
            sb.Append(User.Information);
            sb.Append(",");
            sb.Append(BanReason);
            sb.Append(",");
            sb.Append(FilterId);
            return sb.ToString();
        }

        public string BanUser(string reason)
        {
            return BanUser(reason, 750);
        }

        public string BanUser(string reason, int greaterThanTime)
        {
            // Returns null, meaning nothing to send, for operators and representatives, or when
            // the previous ban is no more than greaterThanTime ms old.
            if (User.IsOperator || User.IsRepresentative)
                return null;
            if (!ExceedsBanTime(greaterThanTime))
                return null;
            BanTime = DateTime.Now.Ticks;
            BanReason = reason;
            // This has no effect if the filter status was locked.
            IsFiltered = true;
            IsBanned = true;
            return "/ban " + User.UnformattedName + " " + reason;
        }
    }
}
