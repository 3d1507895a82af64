/*
 * Gives names to the numeric result codes of clan invite, rank-change and member-removal
 * responses, so a received code can be cast to an enum and compared by name.
 */
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Operator {
    /// <summary>
    /// Values skip numbers, so casting an unlisted code yields an unnamed enum value rather than an
    /// error.
    /// </summary>
    public enum ClanInviteResponseResult { 
        Invitation_accepted = 0x00,
        Invitation_declined = 0x04,
        Failed_to_invite_user = 0x05,
        Clan_is_full = 0x09
    }

    public enum ClanRankResponseResult {
        Successful = 0x00,
        Failed = 0x01,
        CannotChangeYet = 0x02,
        NotAuthorized = 0x07,
        NotAllowed = 0x08
    }

    public enum ClanRemoveMemberResponseResult {
        Removed = 0x00,
        RemvoedFailed = 0x01,
        CanNotBeRemovedYet = 0x02,
        NotAuthorized = 0x07,
        NotAllowed = 0x08
    }
}
