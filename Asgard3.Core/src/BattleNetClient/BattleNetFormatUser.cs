/*
 * Parses one user entry from the chat protocol into readable fields. The constructor stores the
 * raw info bytes as hex in Data, and Information decodes them back to text on each read. Client is
 * parsed from the first word of that text before the IsD2, IsWar3 and IsStandard checks, which all
 * depend on Client, choose how the rest is read. Diablo II entries fill the character, class,
 * level, act and ladder fields from the trailing stat bytes. Standard entries fill the ladder
 * numbers, and Warcraft III entries fill the icon, level and clan. The parameterless constructor
 * lets XmlSerializer rebuild saved instances.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Asgard3.Core.BattleNetClient
{
    // This class is used as a general user class
    public class BattleNetFormatUser
    {
        public BattleNetFormatUser() { }

        public BattleNetFormatUser(String username, int ping, BattleNetUserFlags flags, byte[] info)
        {
            int number;
            this.OpenCharacter = false;
            this.D2IsExpansion = false;
            this.D2IsLadder = false;
            // Data must be set first: Information reads RawData, RawData is decoded from Data, and
            // every later step parses Information.
            this.Data = Extensions.ToHex(info);

            String[] parts;
            // A name like "Char*Account" gives Name "Account", UnformattedName "*Account" and
            // CharacterName "Char"; only the first two pieces of the split are used.
            if (username.Contains("*"))
            {
                parts = username.Split('*');
                this.Name = parts[1];
                this.UnformattedName = "*" + parts[1];
                this.CharacterName = parts[0];
            }
            else
            {
                this.Name = username;
                this.UnformattedName = username;
            }

            // Percent signs, commas and spaces are removed from Name only; UnformattedName keeps
            // them.
            Name = Name.Replace("%", null);
            Name = Name.Replace(",", null);
            Name = Name.Replace(" ", null);

            this.Ping = ping;
            this.Flags = flags;

            if (!String.IsNullOrEmpty(this.Information))
            {
                // The text is split at the first space into at most two pieces: the client and
                // realm word, then the rest of the statistics.
                parts = this.Information.Split(" ".ToCharArray(), 2);

                if (parts.Length > 0 && !String.IsNullOrEmpty(parts[0]))
                {
                    // The first four characters are reversed into the client code, so "PX3W"
                    // becomes "W3XP", and any characters after them become Realm.
                    if (parts[0].Length > 4)
                    {
                        this.Client = ConnectionFunctions.ReverseString(parts[0].Substring(0, 4));
                        this.Realm = parts[0].Substring(4, parts[0].Length - 4);
                    }
                    else
                    {
                        this.Client = ConnectionFunctions.ReverseString(parts[0]);
                    }
                }
                // Diablo 2 Users

                if (this.IsD2 && info != null)
                {
                    // An info block of exactly four bytes marks an open character, which has no
                    // stats to read.
                    if (info.Length == 4)
                    {
                        this.OpenCharacter = true;
                        return;
                    }

                    // This comma split replaces the earlier space split, and its second piece is
                    // the character name.
                    parts = this.Information.Split(',');
                    if (parts.Length < 2)
                        return;

                    this.CharacterName = parts[1];
                    if (info.Length < 33)
                        return;
                    // The last 33 bytes of info are copied to the start of stats, so the offsets
                    // below count from info.Length - 33; for a 40-byte info, stats[13] is
                    // info[20].
                    byte[] stats = new byte[36];
                    Array.Copy(info, info.Length - 33, stats, 0, 33);

                    if (stats.Length > 13)
                        D2CharacterClass = (BattleNetD2StatsCharacterClass)stats[13];
                    if (stats.Length > 25)
                        this.Level = stats[25];
                    if (stats.Length > 26)
                        this.D2CharacterFlags = (BattleNetD2CharacterFlags)stats[26];
                    // Byte 27 is read as expansion acts when the expansion bit of byte 26 is set,
                    // and as original acts otherwise.
                    if (stats.Length > 27)
                    {
                        //If expansion
                        if ((this.D2CharacterFlags & BattleNetD2CharacterFlags.Expansion) ==
                            BattleNetD2CharacterFlags.Expansion)
                        {
                            this.D2IsExpansion = true;
                            this.D2ExpansionActs = (BattleNetD2ExpansionActs)stats[27];
                        }
                        else
                        {
                            this.D2IsExpansion = false;
                            this.D2OriginalActs = (BattleNetD2OriginalActs)stats[27];
                        }
                    }
                    if (stats.Length > 30)
                    {
                        // Any value other than 0xFF in byte 30 marks a ladder character.
                        if (stats[30] != 0xFF)
                            this.D2IsLadder = true;
                        else
                            this.D2IsLadder = false;
                    }
                }

                // This branch runs for clients that are neither D2 nor War3, and only when
                // Information was not empty. The rest after the client word is split on spaces
                // into rating, rank, wins and, at index 5, the high rating. Tokens that fail to
                // parse leave those values at zero.
                if (this.IsStandard)
                {
                    if (parts.Length == 1)
                        return;
                    // A remainder without a space holds nothing this branch reads, so parsing
                    // stops here.
                    if (!parts[1].Contains(" "))
                        return;

                    parts = parts[1].Split(' ');
                    if (parts.Length > 0)
                    {
                        if (Int32.TryParse(parts[0], out number))
                            this.LadderRating = number;
                    }
                    if (parts.Length > 1)
                    {
                        if (Int32.TryParse(parts[1], out number))
                            this.LadderRank = number;
                    }
                    if (parts.Length > 2)
                    {
                        if (Int32.TryParse(parts[2], out number))
                            this.Wins = number;
                    }
                    if (parts.Length > 5)
                    {
                        if (Int32.TryParse(parts[5], out number))
                            this.HighLadderRating = number;
                    }
                }
                else if (IsWar3)
                {
                    // For War3 clients, a remainder with no space is just the icon. Otherwise its
                    // pieces are the icon, the level and a clan tag that is reversed like the
                    // client code.
                    if (parts.Length == 1)
                        return;

                    if (!parts[1].Contains(" "))
                    {
                        this.Icon = parts[1];
                        return;
                    }
                    parts = parts[1].Split(' ');

                    if (parts.Length > 0)
                        Icon = parts[0];
                    if (parts.Length > 1)
                    {
                        if (Int32.TryParse(parts[1], out number))
                            this.Level = number;
                    }
                    if (parts.Length > 2)
                        this.Clan = ConnectionFunctions.ReverseString(parts[2]);
                }
            }
        }

        #region Props
        /// <summary>
        /// Parses the text after the first '#' in Name, so "Bot#2" gives 2; a name with no '#' or
        /// with a non-numeric suffix gives -1.
        /// </summary>
        public int LoadNumber
        {
            get
            {
                if (String.IsNullOrEmpty(Name))
                    return (-1);
                if (!Name.Contains("#"))
                    return (-1);
                int number;
                if (!Int32.TryParse(Name.Split("#".ToCharArray(), 2)[1], out number))
                    return (-1);

                return number;
            }
        }
        public String Name { get; set; }
        public int Wins { get; set; }
        public String Clan { get; set; }
        public int Level { get; set; }
        public String CharacterName { get; set; }
        public String Client { get; set; }
        public int Ping { get; set; }
        public BattleNetUserFlags Flags { get; set; }
        public String Data { get; set; }
        /// <summary>
        /// Decoded from Data on every read and left out of XML, since Data carries the same bytes.
        /// </summary>
        [XmlIgnore]
        public byte[] RawData
        {
            get
            {
                return Extensions.HexToBytes(this.Data);
            }
        }
        [XmlIgnore]
        public String Realm { get; set; }
        public String Icon { get; set; }
        public int LadderRating { get; set; }
        public int LadderRank { get; set; }
        public int HighLadderRating { get; set; }
        public bool OpenCharacter { get; set; }
        [XmlIgnore]
        public BattleNetD2StatsCharacterClass D2CharacterClass { get; set; }
        [XmlIgnore]
        public BattleNetD2CharacterFlags D2CharacterFlags { get; set; }
        public bool D2IsExpansion { get; set; }
        [XmlIgnore]
        public BattleNetD2OriginalActs D2OriginalActs { get; set; }
        [XmlIgnore]
        public BattleNetD2ExpansionActs D2ExpansionActs { get; set; }
        public bool D2IsLadder { get; set; }
        /// <summary>
        /// Decoded from RawData with the system default encoding on every read, so it follows any
        /// change to Data.
        /// </summary>
        [XmlIgnore]
        public String Information { get { return Encoding.Default.GetString(this.RawData); } }
        public string UnformattedName { get; set; }
        #endregion

        #region Functions
        /// <summary>
        /// Each of these flag tests is true only when every bit of the named flag is set in Flags.
        /// </summary>
        public bool IsIgnored
        {
            get
            {
                return (this.Flags & BattleNetUserFlags.Squelched) == BattleNetUserFlags.Squelched;
            }
        }
        public bool IsOperator
        {
            get
            {
                return (this.Flags & BattleNetUserFlags.Channel_Operator) == BattleNetUserFlags.Channel_Operator;
            }
        }
        public bool IsRepresentative
        {
            get
            {
                return (this.Flags & BattleNetUserFlags.Blizzard_Representative) == BattleNetUserFlags.Blizzard_Representative;
            }
        }
        public bool IsD2
        {
            get
            {
                return this.Client == "D2DV" || this.Client == "D2XP";
            }
        }
        public bool IsWar3
        {
            get
            {
                return this.Client == "WAR3" || this.Client == "W3XP";
            }
        }
        /// <summary>
        /// True whenever Client is neither a D2 nor a War3 code, including when Client was never
        /// set.
        /// </summary>
        public bool IsStandard
        {
            get
            {
                return (!IsD2 && !IsWar3);
            }
        }
        #endregion
    }
}
