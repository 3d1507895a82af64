/*
 * Reads a stored Diablo II character: its name, raw stat bytes and expiry time, plus the class,
 * level and game taken from stat offsets 13, 25 and 26.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    public class CharacterItem
    {
        public string Name;
        public byte[] Stats;
        public DateTime Expires;
        public BattleNetGame Game;
        public int Level;
        public BattleNetD2StatsCharacterClass D2CharacterClass;

        public CharacterItem(int time, string name, byte[] stats)
        {
            Name = name;
            Stats = stats;
            // Stats shorter than 33 bytes leave the class, level, game and Expires at their
            // defaults.
            if (stats.Length < 33)
                return;
            D2CharacterClass = (BattleNetD2StatsCharacterClass)stats[13];
            Level = stats[25];
            // The expansion bit in byte 26 decides between D2XP and D2DV.
            if (((BattleNetD2CharacterFlags)stats[26] & BattleNetD2CharacterFlags.Expansion) == BattleNetD2CharacterFlags.Expansion)
                Game = BattleNetGame.D2XP;
            else
                Game = BattleNetGame.D2DV;
            Expires = ConnectionFunctions.UnixTimeStamp(time);
        }
    }
}
