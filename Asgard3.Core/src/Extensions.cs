/*
 * Static extension helpers used across the program. They format TimeSpans in long and short forms,
 * check elapsed time against DateTime.Now, and encode or decode hex strings. They also clean up
 * enum names and turn a typed list into a DataTable by reflecting over its properties. Each method
 * works on its own and none shares state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using static System.TimeSpan;

namespace Asgard3.Core {
    public static class Extensions {
        /// <summary>
        /// Writes only the nonzero parts. For example, 1 day 0 h 5 min 0 s becomes "1 days, 5
        /// minutes, ", which is then trimmed to "1 days, 5 minutes". A span under one second, or a
        /// negative one, gives an empty string.
        /// </summary>
        public static string ToReadableString(this TimeSpan span) {
            string formatted = (span.Days > 0 ? $"{span.Days:0} days, " : string.Empty) +
                               (span.Hours > 0 ? $"{span.Hours:0} hours, " : string.Empty) +
                               (span.Minutes > 0 ? $"{span.Minutes:0} minutes, " : string.Empty) +
                               (span.Seconds > 0 ? $"{span.Seconds:0} seconds" : string.Empty);

            // A trailing separator remains whenever seconds is zero but an earlier part was
            // written.
            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);

            return formatted;
        }

        /// <summary>
        /// Creates one column per property of T, typed as that property, and one row per item in
        /// list order. An empty list gives a table with columns and no rows.
        /// </summary>
        public static DataTable ToDataTable<T>(this IList<T> data) {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof (T));
            DataTable table = new DataTable();
            for (int i = 0; i < properties.Count; i++) {
                PropertyDescriptor prop = properties[i];
                table.Columns.Add(prop.Name, prop.PropertyType);
            }
            // Rows.Add copies the array's values into a new row, so the same buffer can be
            // refilled for each item.
            object[] values = new object[properties.Count];
            foreach (T item in data) {
                for (int i = 0; i < values.Length; i++) {
                    values[i] = properties[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }


        /// <summary>
        /// This is the compact form of ToReadableString: 2 h 30 min 0 s becomes "2h, 30m".
        /// </summary>
        public static string ToReadableStringShort(this TimeSpan span) {
            string formatted = (span.Days > 0 ? $"{span.Days:0}d, " : string.Empty) +
                               (span.Hours > 0 ? $"{span.Hours:0}h, " : string.Empty) +
                               (span.Minutes > 0 ? $"{span.Minutes:0}m, " : string.Empty) +
                               (span.Seconds > 0 ? $"{span.Seconds:0}s" : string.Empty);

            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);

            return formatted;
        }

        /// <summary>
        /// For a flags value such as "A, B" the separator is removed, giving "AB". Underscores then
        /// become spaces, so Read_Only gives "Read Only".
        /// </summary>
        public static string ToNormalizedString(this Enum e)
            => e.ToString().Replace(", ", null).Replace("_", " ");

        /// <summary>
        /// Elapsed time is measured against local DateTime.Now, and the comparison is strict. A
        /// dateTime in the future gives a negative difference, so the result is false.
        /// </summary>
        public static bool TimeExceedsMs(this DateTime dateTime, long count) {
            TimeSpan difference = FromTicks(DateTime.Now.Ticks - dateTime.Ticks);
            return difference.TotalMilliseconds > count;
        }

        public static bool TimeExceedsMinutes(this DateTime dateTime, long count) {
            TimeSpan difference = FromTicks(DateTime.Now.Ticks - dateTime.Ticks);
            return difference.TotalMinutes > count;
        }

        /// <summary>
        /// The result is lowercase: 0x37 + 0x20 = 0x57, so a nibble of 10 maps to 'a'. For example,
        /// 0xAF gives "af". A null array gives an empty string.
        /// </summary>
        public static string ToHex(this byte[] bytes) {
            if (bytes == null) return "";

            char[] c = new char[bytes.Length*2];

            // ix advances twice per byte, once here and once at the second nibble, so byte bx
            // fills chars 2bx and 2bx+1.
            for (int bx = 0, ix = 0; bx < bytes.Length; ++bx, ++ix) {
                byte b = ((byte) (bytes[bx] >> 4));
                c[ix] = (char) (b > 9 ? b + 0x37 + 0x20 : b + 0x30);

                b = ((byte) (bytes[bx] & 0x0F));
                c[++ix] = (char) (b > 9 ? b + 0x37 + 0x20 : b + 0x30);
            }

            return new string(c);
        }

        /// <summary>
        /// Returns the absolute difference, so argument order does not matter.
        /// </summary>
        public static TimeSpan ToTimeSpan(this DateTime dateTime, DateTime compareDateTime) {
            if (dateTime.Ticks < compareDateTime.Ticks) return FromTicks(compareDateTime.Ticks - dateTime.Ticks);
            return FromTicks(dateTime.Ticks - compareDateTime.Ticks);
        }

        /// <summary>
        /// Accepts both upper and lower case. For example, "0aFF" gives {0x0A, 0xFF}. Null, empty
        /// or odd-length input gives an empty array.
        /// </summary>
        public static byte[] HexToBytes(this string str) {
            if (str == null) return new byte[0];
            if (str.Length == 0 || str.Length%2 != 0) return new byte[0];

            byte[] buffer = new byte[str.Length/2];
            char c;
            for (int bx = 0, sx = 0; bx < buffer.Length; ++bx, ++sx) {
                // Convert first half of byte
                c = str[sx];
                // A character above 'Z' takes the lowercase branch, a character between '9' and
                // 'Z' the uppercase branch, and anything else is treated as a digit.
                buffer[bx] = (byte) ((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);

                // Convert second half of byte
                c = str[++sx];
                buffer[bx] |= (byte) (c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
            }

            return buffer;
        }
    }
}
