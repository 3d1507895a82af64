/*
 * Singleton that holds a shared list of Regex objects built once; the list's one pattern matches
 * five or more consecutive letters other than a, e, i, o and u.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Asgard3.Core.BattleNetClient
{
    public sealed class RegexStorage
    {
        private static readonly RegexStorage _instance = new RegexStorage();

        public static RegexStorage Instance
        {
            get { return _instance; }
        }

        private readonly List<Regex> _regexs;

        public static List<Regex> Regexs
        {
            get { return Instance._regexs; }
        }

        private RegexStorage()
        {
            // CacheSize is process-wide, so it affects static Regex calls everywhere.
            Regex.CacheSize = 50;
            _regexs = new List<Regex>
            {
              new Regex("[zrtypqsdfghjklmwxcvbnZRTYPQSDFGHJKLMWXCVBN]{5,}")
            };
        }
    }
}
