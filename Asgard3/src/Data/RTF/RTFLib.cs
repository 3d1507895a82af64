/*
 * Turns Args arrays of alternating Color and string values into RTF lines for the chat box. Each
 * text piece is preceded by the id from BotCore.GetColorId and has its backslashes and braces
 * escaped. Certain accented letters become RTF hex escapes, and the last piece of a line ends with
 * \par. FirstText writes a document's first line with paragraph and font setup, and PlainTextToRtf
 * writes every later line; the caller wraps them in RTFHeader and a color table.
 */
namespace Asgard3.Data.RTF
{
    public static class RTFLib
    {
        public static string RTFHeader = @"{\rtf1\ansi\ansicpg1250\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 Verdana;}}";


        /// <summary>
        /// Runs after the brace and backslash escaping, so the backslashes in its own \'hh escapes
        /// are not doubled; null or empty text becomes an empty string.
        /// </summary>
        private static string EncodeCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return
                text.Replace("ą", @"\'b9")
                    .Replace("ć", @"\'e6")
                    .Replace("ę", @"\'ea")
                    .Replace("ł", @"\'b3")
                    .Replace("ń", @"\'f1")
                    .Replace("ó", @"\'f3")
                    .Replace("ś", @"\'9c")
                    .Replace("ź", @"\'9f")
                    .Replace("ż", @"\'bf")
                    .Replace("Ą", @"\'a5")
                    .Replace("Ć", @"\'c6")
                    .Replace("Ę", @"\'ca")
                    .Replace("Ł", @"\'a3")
                    .Replace("Ń", @"\'d1")
                    .Replace("Ó", @"\'d3")
                    .Replace("Ś", @"\'8c")
                    .Replace("Ź", @"\'8f")
                    .Replace("Ż", @"\'af");
        }

        public static string FirstText(string dateTime, object[] args)
        {
            var s = "";
            s += string.Format(@"\viewkind4\uc1\pard{0}\f0\fs{2} {1}",
                Asgard3.Classes.BotCore.GetColorId(System.Drawing.Color.White), dateTime,
                Asgard3.Core.Functions.GlobalConfig.RTBFont.Size);
            // Args must have even length, because an odd count reads past the end at the last
            // pair; an empty array gives only the setup text and the time, without \par.
            for (var i = 0; i != args.Length; i += 2)
            {
                var color = (System.Drawing.Color) args[i];
                var msg = (string) args[i + 1];
                if (i == 0)
                {
                    // Backslashes are escaped first, since escaping them after the braces would
                    // double the backslashes just added.
                    s += Asgard3.Classes.BotCore.GetColorId(color) + " " + EncodeCharacters(msg?.Replace(@"\",
                        @"\\").Replace(@"{", @"\{").Replace(@"}", @"\}"));
                    // A single pair is both first and last, so it must end the line here; the
                    // last-pair branch below is never reached when i is 0.
                    if (i == 0 && args.Length == 2)
                    {
                        s += @"\par";
                    }
                }
                else if (i + 2 == args.Length)
                {
                    s += Asgard3.Classes.BotCore.GetColorId(color) + " " + EncodeCharacters(msg?.Replace(@"\", @"\\")
                        .Replace(@"{", @"\{")
                        .Replace(@"}", @"\}")) + @"\par";
                }
                else if (i != 0 && i + 2 != args.Length)
                {
                    s += Asgard3.Classes.BotCore.GetColorId(color) + " " + EncodeCharacters(msg?.Replace(@"\", @"\\")
                        .Replace(@"{", @"\{")
                        .Replace(@"}", @"\}"));
                }
            }
            // Embedded newlines become paragraph breaks.
            return s.Replace("\n", @"\par");
        }

        /// <summary>
        /// Works like FirstText but without the paragraph and font setup and without a separate
        /// first-pair case; the time follows a white color id and a space.
        /// </summary>
        public static string PlainTextToRtf(string dateTime, object[] args)
        {
            var s = "";
            s += Asgard3.Classes.BotCore.GetColorId(System.Drawing.Color.White) + " " + dateTime;
            for (var i = 0; i != args.Length; i += 2)
            {
                var color = (System.Drawing.Color) args[i];
                var msg = (string) args[i + 1];
                if (i + 2 == args.Length)
                {
                    s += Asgard3.Classes.BotCore.GetColorId(color) + " " + EncodeCharacters(msg?
                        .Replace(@"\", @"\\").Replace("{", @"\{")
                        .Replace("}", @"\}")) + @"\par";
                }
                else
                {
                    s += Asgard3.Classes.BotCore.GetColorId(color) + " " + EncodeCharacters(msg?.Replace(@"\", @"\\")
                        .Replace(@"{", @"\{")
                        .Replace(@"}", @"\}"));
                }
            }
            return s.Replace("\n", @"\par");
        }
    }
}
