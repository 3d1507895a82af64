/*
 * Clan rank codes run 0 to 4, and None sits at 0x1000 so it never equals a real rank.
 */
namespace Operator {
    public enum ClanRanks : int { 
        None = 0x1000,
        Initate = 0x00,
        Peon = 0x01,
        Grunt = 0x02,
        Shaman = 0x03,
        Cheiftan = 0x04
    }
}
