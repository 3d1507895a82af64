/*
 * Kinds of chat line. SaveChatHistory writes the member names and LoadChatHistory parses them
 * back, so renaming a member makes older history lines fail to load.
 */
namespace Asgard3.Data.Chat
{
    public enum ChatItemId
    {
        UserJoin = 1,
        UserShow = 2,
        UserTalk = 3,
        UserTalkAgain = 4,
        UserEmote = 5,
        UserEmoteAgain = 6,
        UserLeave = 7,
        SelfTalk = 8,
        SelfTalkAgain = 9,
        WhisperReceived = 10,
        WhisperReceivedAgain = 11,
        WhisperSent = 12,
        WhisperSentAgain = 13,
        JoinedChannel = 14,
        InternalMessage = 15,
        Information = 16,
        Error = 17
    }
}
