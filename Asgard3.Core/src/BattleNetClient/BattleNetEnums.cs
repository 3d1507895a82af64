using System;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Members up to 0x17 are the BNCS chat event ids of SID_CHATEVENT and keep their wire
    /// numbers. Unknown (0) and the members from 0x100 up are client events that no message
    /// carries: SentTalk is the bot's own channel line echoed locally, MyUserInfo the bot's own
    /// entry in the channel list.
    /// </summary>
    public enum BattleNetChatEventID
    {
        Unknown = 0x00,
        ShowUser = 0x01,
        Join = 0x02,
        Leave = 0x03,
        Whisper = 0x04,
        Talk = 0x05,
        Broadcast = 0x06,
        ChannelJoined = 0x07,
        UserFlags = 0x09,
        WhisperSent = 0x0A,
        ChannelFull = 0x0D,
        ChannelDoesNotExist = 0x0E,
        ChannelRestricted = 0x0F,
        InformationEvent = 0x12,
        ErrorEvent = 0x13,
        Emote = 0x17,
        SentTalk = 0x100,
        MyUserInfo = 0x101,
    }

    /// <summary>
    /// BNCS message ids; each number is the id byte on the wire, so it must stay as written.
    /// The client also raises its friend and clan events with these ids, one message per event:
    /// a whole friends list is SID_FRIENDSLIST, a friend added SID_FRIENDSADD, removed
    /// SID_FRIENDSREMOVE, moved SID_FRIENDSPOSITION, changed SID_FRIENDSUPDATE; a clan invitation
    /// received SID_CLANINVITATIONRESPONSE, a clan creation invitation SID_CLANCREATIONINVITATION,
    /// the result of a clan creation SID_CLANINVITEMULTIPLE, the bot's own clan and rank
    /// SID_CLANINFO, a new clan list SID_CLANMEMBERLIST, a member's rank change
    /// SID_CLANMEMBERRANKCHANGE, a member removed SID_CLANMEMBERREMOVED, a member's status change
    /// SID_CLANMEMBERSTATUSCHANGE, the bot out of its clan SID_CLANQUITNOTIFY.
    /// </summary>
    public enum BattleNetPacketID
    {
        SID_NULL = 0x00,
        SID_STOPADV = 0x02,
        SID_GETADVLISTEX = 0x09,
        SID_ENTERCHAT = 0x0A,
        SID_GETCHANNELLIST = 0x0B,
        SID_JOINCHANNEL = 0x0C,
        SID_CHATCOMMAND = 0x0E,
        SID_CHATEVENT = 0x0F,
        SID_LEAVECHAT = 0x10,
        SID_FLOODDETECTED = 0x13,
        SID_UDPPINGRESPONSE = 0x14,
        SID_MESSAGEBOX = 0x19,
        SID_PING = 0x25,
        SID_READUSERDATA = 0x26,
        SID_WRITEUSERDATA = 0x27,
        SID_LOGONRESPONSE = 0x29,
        SID_CHANGEPASSWORD = 0x31,
        SID_CREATEACCOUNT = 0x2A,
        SID_PROFILE = 0x35,
        SID_CDKEY2 = 0x36,
        SID_LOGONRESPONSE2 = 0x3A,
        SID_CREATEACCOUNT2 = 0x3D,
        SID_LOGONREALMEX = 0x3E,
        SID_QUERYREALMS2 = 0x40,
        SID_NEWS_INFO = 0x46,
        SID_AUTH_INFO = 0x50,
        SID_AUTH_CHECK = 0x51,
        SID_AUTH_ACCOUNTCREATE = 0x52,
        SID_AUTH_ACCOUNTLOGON = 0x53,
        SID_AUTH_ACCOUNTLOGONPROOF = 0x54,
        SID_AUTH_ACCOUNTCHANGE = 0x55,
        SID_AUTH_ACCOUNTCHANGEPROOF = 0x56,
        SID_SETEMAIL = 0x59,
        SID_RESETPASSWORD = 0x5A,
        SID_CHANGEEMAIL = 0x5B,
        SID_WARDEN = 0x5E,
        SID_FRIENDSLIST = 0x65,
        SID_FRIENDSUPDATE = 0x66,
        SID_FRIENDSADD = 0x67,
        SID_FRIENDSREMOVE = 0x68,
        SID_FRIENDSPOSITION = 0x69,
        SID_CLANFINDCANDIDATES = 0x70,
        SID_CLANINVITEMULTIPLE = 0x71,
        SID_CLANCREATIONINVITATION = 0x72,
        SID_CLANDISBAND = 0x73,
        SID_CLANMAKECHIEFTAIN = 0x74,
        SID_CLANINFO = 0x75,
        SID_CLANQUITNOTIFY = 0x76,
        SID_CLANINVITATION = 0x77,
        SID_CLANREMOVEMEMBER = 0x78,
        SID_CLANINVITATIONRESPONSE = 0x79,
        SID_CLANRANKCHANGE = 0x7A,
        SID_CLANSETMOTD = 0x7B,
        SID_CLANMOTD = 0x7C,
        SID_CLANMEMBERLIST = 0x7D,
        SID_CLANMEMBERREMOVED = 0x7E,
        SID_CLANMEMBERSTATUSCHANGE = 0x7F,
        SID_CLANMEMBERRANKCHANGE = 0x81,
        SID_CLANMEMBERINFORMATION = 0x82,
    }

    /// <summary>
    /// Steps and failures of the logon, reported by the client and printed by name (underscores
    /// read as spaces).
    /// </summary>
    public enum BattleNetLoginEventID
    {
        VersionCheckPassed,
        VersionCheckFailed,
        CDKeyInvalid,
        CDKeyInUse,
        CDKeyBanned,
        CDKeyWrongProduct,
        AccountDoesNotExist,
        InvalidPassword,
        AccountClosed,
        AccountCreated,
        AccountCreateFailed,
        PasswordChanged,
        PasswordChangeFailed,
        PasswordReset,
        EmailRegistered,
        LoginSuccess,
        EnteredChat,
    }

    /// <summary>
    /// Names are the four-letter product codes, which ToString hands to the icon and version-byte
    /// look-ups. Values are the product dwords sent in SID_AUTH_INFO, e.g. STAR = 0x53544152;
    /// ReverseString(DwordToString(value)) gives the code back. No member is 0.
    /// </summary>
    public enum BattleNetGame
    {
        STAR = 0x53544152,
        SEXP = 0x53455850,
        W2BN = 0x5732424E,
        D2DV = 0x44324456,
        D2XP = 0x44325850,
        WAR3 = 0x57415233,
        W3XP = 0x57335850,
    }

    /// <summary>
    /// Standard asks for the profile keys (age, sex, location, description); UserLogon asks for
    /// the account keys (created, last logon, last logoff, time logged). Standard is 0.
    /// </summary>
    public enum BattleNetProfileRequestType
    {
        Standard = 0,
        UserLogon = 1,
    }

    /// <summary>
    /// Channel flags of the SID_CHATEVENT channel event; values combine bitwise as on the wire.
    /// </summary>
    [Flags]
    public enum BattleNetChannelFlags
    {
        Public = 0x01,
        Moderated = 0x02,
        Restricted = 0x04,
        Silent = 0x08,
        System = 0x10,
        ProductSpecific = 0x20,
        GloballyAccessible = 0x1000,
    }

    /// <summary>
    /// How the client answers SID_PING: Normal answers when it arrives, Zero answers at once so the
    /// server shows 0 ms, Negative never answers so the server shows -1 ms.
    /// </summary>
    public enum BattleNetPingType
    {
        Normal = 0,
        Zero = 1,
        Negative = 2,
    }

    /// <summary>
    /// What the anti-idle timer says every IdleTime minutes: the profile's IdleMessage or the bot's
    /// uptime.
    /// </summary>
    public enum AntiIdleType
    {
        Message = 0,
        Uptime = 1,
    }

    /// <summary>
    /// Clan rank byte as the clan messages carry it; Chieftain (4) leads the clan.
    /// </summary>
    public enum BattleNetClanRank
    {
        Initiate = 0x00,
        Peon = 0x01,
        Grunt = 0x02,
        Shaman = 0x03,
        Chieftain = 0x04,
    }

    /// <summary>
    /// Online status byte of a clan member; other values stay plain numbers.
    /// </summary>
    public enum BattleNetClanStatus
    {
        OFFLINE = 0x00,
        ONLINE = 0x01,
    }

    /// <summary>
    /// Result byte of SID_CLANINVITEMULTIPLE; only Failed is followed by the names that failed.
    /// </summary>
    public enum BattleNetClanCreationResponse
    {
        Success = 0x00,
        Declined = 0x04,
        Failed = 0x05,
    }

    /// <summary>
    /// Status byte of a friend; flags combine bitwise. OFFLINE (0) is no flag at all: whether the
    /// friend is online is told by BattleNetFriendsLocation.
    /// </summary>
    [Flags]
    public enum BattleNetFriendsStatus
    {
        OFFLINE = 0x00,
        MUTUAL = 0x01,
        DND = 0x02,
        AWAY = 0x04,
    }

    /// <summary>
    /// Location byte of a friend, as the friends messages carry it.
    /// </summary>
    public enum BattleNetFriendsLocation
    {
        OFFLINE = 0x00,
        NOTCHAT = 0x01,
        CHAT = 0x02,
        PUBLICGAME = 0x03,
        PRIVATEGAME = 0x04,
        PRIVATEGAMEMUTUAL = 0x05,
    }

    /// <summary>
    /// Character class byte (offset 13) of Diablo II character stats; the stats store it from 1.
    /// </summary>
    public enum BattleNetD2StatsCharacterClass
    {
        Amazon = 0x01,
        Sorceress = 0x02,
        Necromancer = 0x03,
        Paladin = 0x04,
        Barbarian = 0x05,
        Druid = 0x06,
        Assassin = 0x07,
    }

    /// <summary>
    /// Act byte (offset 27) of a classic Diablo II character: the acts counted up through the
    /// three difficulties. Names are printed with underscores read as spaces.
    /// </summary>
    public enum BattleNetD2OriginalActs
    {
        Normal_Act_1,
        Normal_Act_2,
        Normal_Act_3,
        Normal_Act_4,
        Nightmare_Act_1,
        Nightmare_Act_2,
        Nightmare_Act_3,
        Nightmare_Act_4,
        Hell_Act_1,
        Hell_Act_2,
        Hell_Act_3,
        Hell_Act_4,
        Completed,
    }

    /// <summary>
    /// Act byte (offset 27) of an expansion Diablo II character, which has five acts per
    /// difficulty.
    /// </summary>
    public enum BattleNetD2ExpansionActs
    {
        Normal_Act_1,
        Normal_Act_2,
        Normal_Act_3,
        Normal_Act_4,
        Normal_Act_5,
        Nightmare_Act_1,
        Nightmare_Act_2,
        Nightmare_Act_3,
        Nightmare_Act_4,
        Nightmare_Act_5,
        Hell_Act_1,
        Hell_Act_2,
        Hell_Act_3,
        Hell_Act_4,
        Hell_Act_5,
        Completed,
    }

    /// <summary>
    /// Character flags byte (offset 26) of Diablo II character stats; flags combine bitwise.
    /// </summary>
    [Flags]
    public enum BattleNetD2CharacterFlags
    {
        Hardcore = 0x04,
        Dead = 0x08,
        Expansion = 0x20,
        Ladder = 0x40,
    }
}
