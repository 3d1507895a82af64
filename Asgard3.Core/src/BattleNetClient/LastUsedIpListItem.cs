/*
 * Pairs an IP address with the time it was last used; both values can be changed.
 */
using System;
using System.Net;

namespace Asgard3.Core.BattleNetClient
{
    public class LastUsedIpListItem
    {
        public IPAddress IP { get; set; }
        public DateTime LastUsed { get; set; }

        public LastUsedIpListItem(IPAddress ip, DateTime lastUsed)
        {
            IP = ip;
            LastUsed = lastUsed;
        }
    }
}
