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


    /// <summary>
    /// One bit per letter A..Z, because UserDatabaseList.StringToFlags parses a flag string one
    /// letter at a time. The named permissions are aliases of their letter. Members are declared in
    /// value order with each letter after its aliases, so ToString of a value prints the letters
    /// (e.g. "A, C, D"), which StringToFlags and Enum.Parse read back; Enum.Parse also reads the
    /// alias names. All (every letter) prints as "All", which CompareFlags then reads as every
    /// letter together, not any one of them. None is the only zero member: a second one (the old
    /// EmptyFlag) makes Mono's ToString list it in every value, and CompareFlags then passes
    /// anyone.
    /// </summary>
    [Flags]
    public enum DbFlags
    {
        None = 0x0,
        Owner = A,
        OwnerAccess = A,
        A = 1 << 0,
        Shitlist = B,
        Nemesis = B,
        Banned = B,
        B = 1 << 1,
        Commands = C,
        CommandAccess = C,
        C = 1 << 2,
        DesignateAccess = D,
        D = 1 << 3,
        CommandExploit = E,
        E = 1 << 4,
        Friend = F,
        F = 1 << 5,
        Normal = G,
        Guest = G,
        G = 1 << 6,
        Helper = H,
        H = 1 << 7,
        AdminChat = I,
        Admin = I,
        Administrator = I,
        I = 1 << 8,
        JuniorOperator = J,
        J = 1 << 9,
        AutoOp = K,
        K = 1 << 10,
        BNLogon = L,
        L = 1 << 11,
        SetMOTD = M,
        M = 1 << 12,
        CreateChannel = N,
        N = 1 << 13,
        Operator = O,
        OperatorAccess = O,
        Op = O,
        O = 1 << 14,
        Program = P,
        P = 1 << 15,
        QUAFlag = Q,
        Q = 1 << 16,
        ReloadConfigs = R,
        R = 1 << 17,
        Sanctuary = S,
        Sacred = S,
        S = 1 << 18,
        Template = T,
        T = 1 << 19,
        UserBan = U,
        U = 1 << 20,
        No_View = V,
        V = 1 << 21,
        Whisper = W,
        W = 1 << 22,
        PrefixAccess = X,
        X = 1 << 23,
        PrefixOperatorAccess = Y,
        Y = 1 << 24,
        PrefixBanned = Z,
        Z = 1 << 25,
        AllFlags = All,
        All = (1 << 26) - 1
    }

    public enum CommandTargetType
    {
        Channel,
        Whisper
    }

    #endregion
}
