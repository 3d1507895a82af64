/*
 * Holds one clan member's name, rank, online status and location.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    // Battle.Net Clan User
    public class BattleNetClanUser
    {
        public BattleNetClanUser(String username, byte rank, byte onlineStatus, String location)
        {
            Name = username;
            // The rank and status bytes are cast straight to enums, so values with no named member
            // are kept as plain numbers.
            Rank = (BattleNetClanRank)rank;
            Status = (BattleNetClanStatus)onlineStatus;
            Location = location;
        }

        public string Name;
        public BattleNetClanRank Rank;
        public BattleNetClanStatus Status;
        public string Location;
    }
}
