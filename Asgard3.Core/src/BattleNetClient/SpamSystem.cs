/*
 * Detects repeated chat messages using two bounded first-in, first-out histories: one of message
 * texts and one of user and text pairs. Each CheckSpam returns true when the entry is already
 * held; otherwise it records the entry and drops the oldest once more than 20 are kept.
 */
using System.Collections.Generic;
using System.Linq;

namespace Asgard3.Core.BattleNetClient
{
    public class SpamItem
    {
        public SpamItem(string message, BattleNetFormatUser user)
        {
            User = user;
            Message = message;
        }

        public SpamItem(string message)
        {
            Message = message;
        }

        public BattleNetFormatUser User { get; set; }

        public string Message { get; set; }
    }

    public class SpamSystem
    {
        private readonly List<SpamItem> _spamUserList = new List<SpamItem>();
        private readonly List<SpamItem> _spamList = new List<SpamItem>();

        private const byte SpamLimit = 20;
        private const byte SpamUserLimit = 20;
        private const byte MessageLowerLimit = 20;
        private const byte MessageUpperLimit = 200;

        public SpamSystem()
        {
        }

        public int RepeatedMessageCount(string message)
        {
            // Lengths from 20 to 200 inclusive are counted. Because the per-user check never
            // stores the same user and text twice, the result is the number of distinct users
            // (compared with ==) among the last 20 entries.
            if (message.Length >= MessageLowerLimit && message.Length <= MessageUpperLimit)
                return _spamUserList.Count(i => i.Message == message);
            return 0;
        }

        public bool CheckSpam(string message)
        {
            // Only texts of 21 to 199 characters are tracked; shorter or longer ones are never
            // reported or stored.
            if (message.Length <= MessageLowerLimit || message.Length >= MessageUpperLimit)
                return false;
            if (_spamList.Find(item => item.Message == message) != null)
                return true;

            _spamList.Add(new SpamItem(message));
            if (_spamList.Count > SpamLimit)
            {
                RemoveSpam(_spamList);
            }

            return false;
        }

        public bool CheckSpam(BattleNetFormatUser user, string message)
        {
            // There is no length filter here, and a repeat is recognised only while the pair is
            // still among the 20 kept.
            if (_spamUserList.Find(item => item.User == user && item.Message == message) != null)
                return true;

            _spamUserList.Add(new SpamItem(message, user));
            if (_spamUserList.Count > SpamUserLimit)
            {
                RemoveSpam(_spamUserList);
            }

            return false;
        }

        private static void RemoveSpam(List<SpamItem> spamList)
        {
            lock (spamList)
            {
                spamList.RemoveAt(0);
            }
        }
    }
}
