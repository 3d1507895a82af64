/*
 * Holds a clan invitation to several users, with a clan name, a clan tag and a cookie that is
 * generated when first needed.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    public class BattleNetClanInviteMultiple
    {
        int _cookie;

        public int Cookie 
        {
            get
            {
                // A zero cookie is replaced on first read by a random value from 100 to 99999, and
                // later reads return that same value.
                if (_cookie == 0)
                {
                    Random random = new Random();
                    random.Next();
                    _cookie = random.Next(100, 100000);
                }
                return _cookie;
            }
            set
            {
                _cookie = value;
            }
         }
        public String ClanName { get; set; }
        public String ClanTag { get; set; }
        public String[] Users { get; set; }
    }
}
