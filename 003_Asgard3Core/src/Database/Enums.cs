#region

using System;

#endregion

namespace Asgard3.Core.Database
{
    #region General Config

    public enum ProbationMode
    {
        None,
        Ban,
        Guard
    }


    public enum BotHostType
    {
        NotSet = 0,
        AmericanWest = 1,
        /// <summary>
        /// Values are not in declaration order; Europe is 2, East is 3, and 4 is unused.
        /// </summary>
        AmericanEast = 3,
        Europe = 2,
        Asia = 5
    }

    public enum BotMode
    {
        All,
        Filter,
        DualCount,
        Delayed
    }

    public enum AccessMod
    {
        Off,
        On
    }

    #endregion

    #region Packet Logs

    public enum LogTypes
    {
        SSHC,
        BNET,
        PVPGN,
        PVPGNOLD,
        XP
    }

    #endregion

    #region Enumerators

    public enum AliasType
    {
        Normal,
        Parent,
        Child
    }

    public enum RankItemTypes
    {
        Commands,
        Flags,
        Default
    }

    public enum BotShutdownType
    {
        Quit,
        Off,
        Sleep,
        Hibernate,
        LockMachine,
        None
    }

    public enum SoundType
    {
        None,
        Toast
    }


    public enum CommandLocation
    {
        Empty
            ,
        Channel,
        Whisper,
        All
    }

    /// <summary>
    /// These values overlap as bits, e.g. Owner (5) equals Commands | Shitlist, so HasFlag checks
    /// can match more than one name.
    /// </summary>
    [Flags]
    public enum DbFlags
    {
        EmptyFlag = 0x0,
        Commands = 0x1,
        Normal = 0x2,
        AdminChat = 0x3,
        Shitlist = 0x4,
        Owner = 0X5,
        Nemesis = 0X6
    }

    public enum CommandTargetType
    {
        Channel,
        Whisper
    }

    #endregion
}
