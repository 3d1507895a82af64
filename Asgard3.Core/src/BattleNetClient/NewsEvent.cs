/*
 * Holds news from the server: NewsEventArgs carries the entry total and three Unix timestamps
 * converted with ConnectionFunctions.FromUnixTime, plus a list that callers fill with NewsEntry
 * items.
 */
using System;
using System.Collections.Generic;

namespace Asgard3.Core.BattleNetClient
{
    public class NewsEntry
    {
        public DateTime Timestamp { get; set; }
        public string News { get; set; }

        public NewsEntry(int timeStamp, string news)
        {
            // A timestamp of 0 or less is not converted, which leaves Timestamp at
            // default(DateTime).
            if (timeStamp > 0)
                Timestamp = ConnectionFunctions.FromUnixTime(timeStamp);
            News = news;
        }
    }

    public class NewsEventArgs
    {
        public int TotalEntries { get; set; }

        public DateTime OldestNewsTimestamp { get; set; }

        public DateTime NewestNewsTimestamp { get; set; }

        public DateTime LastLogin { get; set; }

        public List<NewsEntry> Entries { get; set; }

        public NewsEventArgs(int totalEntries, int lastLogin, int oldestNewsTimestamp, int newestNewsTimestamp)
        {
            // Entries starts empty, never null, and the header timestamps are converted even when
            // they are 0.
            Entries = new List<NewsEntry>();
            TotalEntries = totalEntries;
            OldestNewsTimestamp = ConnectionFunctions.FromUnixTime(oldestNewsTimestamp);
            NewestNewsTimestamp = ConnectionFunctions.FromUnixTime(newestNewsTimestamp);
            LastLogin = ConnectionFunctions.FromUnixTime(lastLogin);
        }
    }
}
