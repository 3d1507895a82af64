/*
 * Carries the data of a clan creation event: a cookie, a numeric clan tag, the clan name, the
 * inviting user and the list of invited users, all stored as given.
 */
using System;
using System.Collections.Generic;

namespace Asgard3.Core.BattleNetClient
{
    // BattleNet Clan Create Args
    public class BattleNetClanCreationArgs
    {
        public BattleNetClanCreationArgs(int cookie, int clantag, String clanname, String inviter, List<String> users)
        {
            Users = users;
            Inviter = inviter;
            Clanname = clanname;
            Clantag = clantag;
            Cookie = cookie;
        }

        public int Cookie;
        public int Clantag;
        public String Clanname;
        public String Inviter;
        public List<String> Users;
    }
}
