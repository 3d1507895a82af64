using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Helpers shared by the client, the programs and the plugins.
    /// </summary>
    public static class ConnectionFunctions
    {
        /// <summary>
        /// True in the console program, which has no forms to marshal onto.
        /// </summary>
        public static bool IsCLI { get; set; }

        /// <summary>
        /// The main window; work that touches the UI is invoked onto its thread.
        /// </summary>
        public static Form Main { get; set; }

        public delegate void EmptyDelegate();

        public static bool IsLinux()
        {
            return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
        }

        /// <summary>
        /// Turns the code's backslash paths into this system's separator; null stays null.
        /// </summary>
        public static string FormatDirectory(this string path)
        {
            return path?.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string ReverseString(string text)
        {
            return new string(text.Reverse().ToArray());
        }

        /// <summary>
        /// The four bytes of the dword as sent (little-endian) read as ASCII, so 0x53544152 gives
        /// "RATS"; ReverseString gives the product code back.
        /// </summary>
        public static string DwordToString(int value)
        {
            return Encoding.ASCII.GetString(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Battle.net account times are FILETIMEs written as "high low"; callers pass the high part
        /// only, so the time is right to within about seven minutes. Local time.
        /// </summary>
        public static DateTime FromBattleNetTime(int high)
        {
            return DateTime.FromFileTime((long)(uint)high << 32);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, as local time.
        /// </summary>
        public static DateTime FromUnixTime(int seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((uint)seconds).ToLocalTime();
        }

        public static DateTime UnixTimeStamp(int seconds)
        {
            return FromUnixTime(seconds);
        }

        /// <summary>
        /// Drops a realm suffix: "bob@Azeroth" and "bob#USWest" give "bob", while a load number
        /// such as "bob#2" stays.
        /// </summary>
        public static string RemoveRealm(string name)
        {
            int at = name.LastIndexOf('@');
            if (at < 0 && (at = name.LastIndexOf('#')) >= 0 && name.Substring(at + 1).All(char.IsDigit))
                at = -1;
            return at < 0 ? name : name.Substring(0, at);
        }

        public static string RemoveUnderScore(this string text)
        {
            return text.Replace('_', ' ');
        }

        /// <summary>
        /// Every member of BattleNetGame is already a product, so the game comes back as it is.
        /// </summary>
        public static BattleNetGame ConvertGameToProductValue(BattleNetGame game)
        {
            return game;
        }

        /// <summary>
        /// The bytes as text in the system's default encoding, as BattleNetFormatUser reads them.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            return Encoding.Default.GetString(data);
        }

        /// <summary>
        /// Returns true when the key is NOT valid for the product, with the reason in error. The
        /// key comes back in its stored form: upper case, without dashes or spaces. StarCraft keys
        /// are 13 digits; Warcraft II keys 16 characters, Warcraft III keys 26, Diablo II keys 16
        /// or 26, from the letters and digits Blizzard keys use. The connection types that hash
        /// locally (Hashes, EMNet) also need the key to decode, as their logon decodes it.
        /// </summary>
        public static bool TryValidateCDKey(string key, BattleNetGame game, ConnectionType type, out string newKey, out int keyLength, out string error)
        {
            newKey = (key ?? "").ToUpper().Replace("-", null).Replace(" ", null);
            keyLength = newKey.Length;
            string alphabet = keyLength == 13 ? "0123456789" : keyLength == 16 ? "246789BCDEFGHJKMNPRTVWXZ" : "246789BCDEFGHJKMNPRTVWXYZ";
            int[] lengths;
            switch (ConvertGameToProductValue(game))
            {
                case BattleNetGame.STAR:
                case BattleNetGame.SEXP: lengths = new[] { 13 }; break;
                case BattleNetGame.W2BN: lengths = new[] { 16 }; break;
                case BattleNetGame.D2DV:
                case BattleNetGame.D2XP: lengths = new[] { 16, 26 }; break;
                default: lengths = new[] { 26 }; break;
            }
            error = !lengths.Contains(keyLength) ? string.Format("A {0} CD-key has {1} characters, not {2}.", game, string.Join(" or ", lengths), keyLength)
                : newKey.Any(c => alphabet.IndexOf(c) < 0) ? string.Format("The {0} CD-key holds characters no CD-key uses.", game)
                : (type == ConnectionType.Hashes || type == ConnectionType.EMNet) && !new MBNCSUtil.CdKey(newKey).IsValid ? string.Format("The {0} CD-key does not decode: its check digits are wrong.", game) : null;
            return error != null;
        }
    }
}
