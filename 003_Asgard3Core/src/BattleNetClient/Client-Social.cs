using System.Collections.Generic;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Friends, clans, user profiles, news and message boxes.
    /// </summary>
    public partial class BattleNetClient
    {
        public List<BattleNetFriendUser> FriendsList { get; internal set; }
        public List<BattleNetClanUser> ClanList { get; internal set; }
        public string CurrentClan { get; internal set; }

        public void CreateClan(BattleNetClanInviteMultiple clan)
        {
        }

        public void RequestProfile(string username, BattleNetProfileRequestType type)
        {
        }
    }

    internal partial class ParseBNCS
    {
    }
}
