/*
 * Wraps chat users and clan members so that lists can hold them: ChannelItem pairs a UserItem with
 * the chat event that produced it, and ClanItem wraps a clan member.
 */
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Data.Channel
{
    public class ChannelItem
    {
        public BattleNetChatEventID EventId;
        public ChannelItemUpdatedType UpdatedType;

        /// <summary>
        /// Without an event id, the item is marked Unknown.
        /// </summary>
        public ChannelItem(UserItem userItem)
        {
            Item = userItem;
            EventId = BattleNetChatEventID.Unknown;
        }

        public ChannelItem(UserItem userItem, BattleNetChatEventID eventId)
        {
            Item = userItem;
            EventId = eventId;
        }

        public UserItem Item { get; set; }

        public bool Updated { get; set; }
    }

    class ClanItem
    {
        public BattleNetClanUser Member { get; set; }
        string Icon { get; set; }

        public string HTML { get; set; }

        public ClanItem(BattleNetClanUser member)
        {
            Member = member;
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void Process(BattleNetClanUser user, Classes.Bot bot)
        {
        }
    }
}
