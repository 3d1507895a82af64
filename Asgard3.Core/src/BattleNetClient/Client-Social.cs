using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Friends, clans, user profiles, news and message boxes.
    /// </summary>
    public partial class BattleNetClient
    {
        public List<BattleNetFriendUser> FriendsList { get; internal set; }
        public List<BattleNetClanUser> ClanList { get; internal set; }
        /// <summary>
        /// The tag of the bot's clan, or null when it is in none.
        /// </summary>
        public string CurrentClan { get; internal set; }

        /// <summary>
        /// The profile keys of a Standard request, in the order BattleNetProfile reads them, and
        /// the account keys of a UserLogon request.
        /// </summary>
        internal static readonly string[] ProfileKeys = { "profile\\age", "profile\\sex", "profile\\location", "profile\\description" };
        internal static readonly string[] AccountKeys = { "System\\Account Created", "System\\Last Logon", "System\\Last Logoff", "System\\Time Logged" };

        /// <summary>
        /// Requests waiting for their answer, by cookie.
        /// </summary>
        internal readonly Dictionary<int, CookieStorage> Cookies = new Dictionary<int, CookieStorage>();
        internal BattleNetClanInviteMultiple PendingClan;
        private static int _lastCookie;

        /// <summary>
        /// Checks the tag (SID_CLANFINDCANDIDATES); when it is free the users are invited
        /// (SID_CLANINVITEMULTIPLE) and the result is raised as SID_CLANINVITEMULTIPLE with the
        /// BattleNetClanCreationResponse and the users who failed.
        /// </summary>
        public void CreateClan(BattleNetClanInviteMultiple clan)
        {
            PendingClan = clan;
            var o = new DataBuffer();
            o.InsertInt32(clan.Cookie);
            o.InsertInt32(ClanTagToInt(clan.ClanTag));
            SendBnetPacket(BattleNetPacketID.SID_CLANFINDCANDIDATES, o);
        }

        /// <summary>
        /// Asks for the profile keys (Standard) or the account keys (UserLogon) of one account;
        /// the answer is raised through HandleBattleNetProfile.
        /// </summary>
        public void RequestProfile(string username, BattleNetProfileRequestType type)
        {
            if (string.IsNullOrEmpty(username))
                return;
            string[] keys = type == BattleNetProfileRequestType.UserLogon ? AccountKeys : ProfileKeys;
            int cookie = Interlocked.Increment(ref _lastCookie);
            lock (Cookies)
                Cookies[cookie] = new CookieStorage(cookie, CookieType.BattleNetProfile, username, type);
            var o = new DataBuffer();
            o.InsertInt32(1);
            o.InsertInt32(keys.Length);
            o.InsertInt32(cookie);
            o.InsertCString(username);
            foreach (string key in keys)
                o.InsertCString(key);
            SendBnetPacket(BattleNetPacketID.SID_READUSERDATA, o);
        }

        /// <summary>
        /// A clan tag of up to four characters as the dword the clan messages carry.
        /// </summary>
        internal static int ClanTagToInt(string tag)
        {
            return (tag ?? "").Take(4).Aggregate(0, (value, c) => value << 8 | (byte)c);
        }

        internal static string ClanTagToString(int tag)
        {
            return ConnectionFunctions.ReverseString(ConnectionFunctions.DwordToString(tag)).Trim('\0');
        }

        internal void PassFriendEvent(BattleNetPacketID id, params object[] o)
        {
            HandleBattleNetFriendEvents?.Invoke(id, o);
        }

        internal void PassClanEvent(BattleNetPacketID id, params object[] o)
        {
            HandleBattleNetClanEvents?.Invoke(id, o);
        }

        internal void PassProfile(BattleNetProfile profile)
        {
            HandleBattleNetProfile?.Invoke(profile);
        }

        internal void PassNews(NewsEventArgs news)
        {
            HandleNewsEvent?.Invoke(this, news);
        }

        internal void PassMessageBox(int style, string text, string caption)
        {
            HandleMessageBox?.Invoke(style, text, caption);
        }
    }

    internal partial class ParseBNCS
    {
        partial void RegisterSocial()
        {
            BNCS.Add(BattleNetPacketID.SID_FRIENDSLIST, Handle_0x65);
            BNCS.Add(BattleNetPacketID.SID_FRIENDSUPDATE, Handle_0x66);
            BNCS.Add(BattleNetPacketID.SID_FRIENDSADD, Handle_0x67);
            BNCS.Add(BattleNetPacketID.SID_FRIENDSREMOVE, Handle_0x68);
            BNCS.Add(BattleNetPacketID.SID_FRIENDSPOSITION, Handle_0x69);
            BNCS.Add(BattleNetPacketID.SID_READUSERDATA, Handle_0x26);
            BNCS.Add(BattleNetPacketID.SID_NEWS_INFO, Handle_0x46);
            BNCS.Add(BattleNetPacketID.SID_MESSAGEBOX, dr => con.PassMessageBox(dr.ReadInt32(), dr.ReadCString(), dr.ReadCString()));
            BNCS.Add(BattleNetPacketID.SID_CLANFINDCANDIDATES, Handle_0x70);
            BNCS.Add(BattleNetPacketID.SID_CLANINVITEMULTIPLE, Handle_0x71);
            BNCS.Add(BattleNetPacketID.SID_CLANCREATIONINVITATION, Handle_0x72);
            BNCS.Add(BattleNetPacketID.SID_CLANINFO, Handle_0x75);
            BNCS.Add(BattleNetPacketID.SID_CLANQUITNOTIFY, Handle_0x76);
            BNCS.Add(BattleNetPacketID.SID_CLANINVITATIONRESPONSE, Handle_0x79);
            BNCS.Add(BattleNetPacketID.SID_CLANMEMBERLIST, Handle_0x7D);
            BNCS.Add(BattleNetPacketID.SID_CLANMEMBERREMOVED, Handle_0x7E);
            BNCS.Add(BattleNetPacketID.SID_CLANMEMBERSTATUSCHANGE, Handle_0x7F);
            BNCS.Add(BattleNetPacketID.SID_CLANMEMBERRANKCHANGE, Handle_0x81);
        }

        /// <summary>
        /// After the home channel join: the friends list, the news and the bot's own account
        /// record. The server sends the clan info by itself.
        /// </summary>
        partial void EnteredChatSocial()
        {
            con.SendBnetPacket(BattleNetPacketID.SID_FRIENDSLIST, new DataBuffer());
            var news = new DataBuffer();
            news.InsertInt32(0);                // newest news seen: none
            con.SendBnetPacket(BattleNetPacketID.SID_NEWS_INFO, news);
            con.RequestProfile(con.Settings.username, BattleNetProfileRequestType.UserLogon);
        }

        #region Friends
        static BattleNetFriendUser ReadFriend(string name, DataReader dr)
        {
            return new BattleNetFriendUser(name, dr.ReadByte(), dr.ReadByte(), dr.ReadInt32(), dr.ReadCString());
        }

        void Handle_0x65(DataReader dr)
        {
            int count = dr.ReadByte();
            var list = new List<BattleNetFriendUser>();
            for (int i = 0; i < count; i++)
                list.Add(ReadFriend(dr.ReadCString(), dr));
            con.FriendsList = list;
            con.PassFriendEvent(BattleNetPacketID.SID_FRIENDSLIST);
        }

        /// <summary>
        /// An entry's location and status changed (the location comes first in this message).
        /// </summary>
        void Handle_0x66(DataReader dr)
        {
            int entry = dr.ReadByte();
            var list = con.FriendsList;
            if (list == null || entry >= list.Count)
                return;
            byte location = dr.ReadByte(), status = dr.ReadByte();
            var friend = new BattleNetFriendUser(list[entry].Name, status, location, dr.ReadInt32(), dr.ReadCString());
            list[entry] = friend;
            con.PassFriendEvent(BattleNetPacketID.SID_FRIENDSUPDATE, friend);
        }

        void Handle_0x67(DataReader dr)
        {
            var friend = ReadFriend(dr.ReadCString(), dr);
            (con.FriendsList ?? (con.FriendsList = new List<BattleNetFriendUser>())).Add(friend);
            con.PassFriendEvent(BattleNetPacketID.SID_FRIENDSADD, friend);
        }

        void Handle_0x68(DataReader dr)
        {
            int entry = dr.ReadByte();
            var list = con.FriendsList;
            if (list == null || entry >= list.Count)
                return;
            string name = list[entry].Name;
            list.RemoveAt(entry);
            con.PassFriendEvent(BattleNetPacketID.SID_FRIENDSREMOVE, name);
        }

        void Handle_0x69(DataReader dr)
        {
            int from = dr.ReadByte(), to = dr.ReadByte();
            var list = con.FriendsList;
            if (list == null || from >= list.Count || to >= list.Count)
                return;
            var friend = list[from];
            list.RemoveAt(from);
            list.Insert(to, friend);
            con.PassFriendEvent(BattleNetPacketID.SID_FRIENDSPOSITION, friend);
        }
        #endregion

        #region Profiles, news
        /// <summary>
        /// The answer to RequestProfile, matched to its request by the cookie; a profile is
        /// editable (not ReadOnly) only when it is the bot's own.
        /// </summary>
        void Handle_0x26(DataReader dr)
        {
            int accounts = dr.ReadInt32(), keys = dr.ReadInt32(), cookie = dr.ReadInt32();
            CookieStorage request;
            lock (con.Cookies)
            {
                if (!con.Cookies.TryGetValue(cookie, out request))
                    return;
                con.Cookies.Remove(cookie);
            }
            var values = new List<string>();
            for (int i = 0; i < accounts * keys; i++)
                values.Add(dr.ReadCString());
            var user = (string)request.Objs[0];
            bool own = string.Equals(user, con.Settings.username, StringComparison.OrdinalIgnoreCase);
            con.PassProfile(new BattleNetProfile(user, (BattleNetProfileRequestType)request.Objs[1], !own, values));
        }

        void Handle_0x46(DataReader dr)
        {
            int count = dr.ReadByte();
            var news = new NewsEventArgs(count, dr.ReadInt32(), dr.ReadInt32(), dr.ReadInt32());
            for (int i = 0; i < count; i++)
                news.Entries.Add(new NewsEntry(dr.ReadInt32(), dr.ReadCString()));
            con.PassNews(news);
        }
        #endregion

        #region Clans
        /// <summary>
        /// The tag check of CreateClan; a free tag sends the invitations, otherwise the creation
        /// fails for every user and the reason is shown as an error.
        /// </summary>
        void Handle_0x70(DataReader dr)
        {
            var clan = con.PendingClan;
            if (clan == null || dr.ReadInt32() != clan.Cookie)
                return;
            int status = dr.ReadByte();
            if (status != 0)
            {
                con.PendingClan = null;
                string reason = status == 1 ? "The clan tag is already taken." : status == 8 ? "You are already in a clan." : "The clan tag is not valid.";
                con.PassChatEvent(BattleNetChatEventID.ErrorEvent, null, reason, false, reason);
                con.PassClanEvent(BattleNetPacketID.SID_CLANINVITEMULTIPLE, BattleNetClanCreationResponse.Failed, clan.Users.ToList());
                return;
            }
            var users = clan.Users.Where(u => !string.IsNullOrEmpty(u)).ToList();
            var o = new DataBuffer();
            o.InsertInt32(clan.Cookie);
            o.InsertCString(clan.ClanName);
            o.InsertInt32(BattleNetClient.ClanTagToInt(clan.ClanTag));
            o.InsertByte((byte)users.Count);
            users.ForEach(o.InsertCString);
            con.SendBnetPacket(BattleNetPacketID.SID_CLANINVITEMULTIPLE, o);
        }

        void Handle_0x71(DataReader dr)
        {
            dr.ReadInt32();
            var result = (BattleNetClanCreationResponse)dr.ReadByte();
            var failed = new List<string>();
            while (dr.Position < dr.Length)
                failed.Add(dr.ReadCString());
            con.PendingClan = null;
            con.PassClanEvent(BattleNetPacketID.SID_CLANINVITEMULTIPLE, result, failed);
        }

        void Handle_0x72(DataReader dr)
        {
            int cookie = dr.ReadInt32(), tag = dr.ReadInt32();
            string name = dr.ReadCString(), inviter = dr.ReadCString();
            var users = new List<string>();
            for (int count = dr.ReadByte(); users.Count < count;)
                users.Add(dr.ReadCString());
            con.PassClanEvent(BattleNetPacketID.SID_CLANCREATIONINVITATION, new BattleNetClanCreationArgs(cookie, tag, name, inviter, users));
        }

        /// <summary>
        /// The bot's clan and rank: the member list is asked for at once.
        /// </summary>
        void Handle_0x75(DataReader dr)
        {
            dr.ReadByte();
            con.CurrentClan = BattleNetClient.ClanTagToString(dr.ReadInt32());
            con.PassClanEvent(BattleNetPacketID.SID_CLANINFO, (BattleNetClanRank)dr.ReadByte());
            var o = new DataBuffer();
            o.InsertInt32(0);
            con.SendBnetPacket(BattleNetPacketID.SID_CLANMEMBERLIST, o);
        }

        /// <summary>
        /// The bot left its clan, was removed or the clan was disbanded; o[0] is the status.
        /// </summary>
        void Handle_0x76(DataReader dr)
        {
            con.CurrentClan = null;
            con.ClanList = null;
            con.PassClanEvent(BattleNetPacketID.SID_CLANQUITNOTIFY, dr.ReadByte());
        }

        /// <summary>
        /// An invitation to a clan: the client, cookie, tag, clan name and inviter, as the
        /// invitation window takes them.
        /// </summary>
        void Handle_0x79(DataReader dr)
        {
            int cookie = dr.ReadInt32(), tag = dr.ReadInt32();
            con.PassClanEvent(BattleNetPacketID.SID_CLANINVITATIONRESPONSE, con, cookie, tag, dr.ReadCString(), dr.ReadCString());
        }

        void Handle_0x7D(DataReader dr)
        {
            dr.ReadInt32();
            var list = new List<BattleNetClanUser>();
            for (int count = dr.ReadByte(); list.Count < count;)
                list.Add(new BattleNetClanUser(dr.ReadCString(), dr.ReadByte(), dr.ReadByte(), dr.ReadCString()));
            con.ClanList = list;
            con.PassClanEvent(BattleNetPacketID.SID_CLANMEMBERLIST);
        }

        BattleNetClanUser FindClanUser(string name)
        {
            return con.ClanList?.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        void Handle_0x7E(DataReader dr)
        {
            string name = dr.ReadCString();
            var user = FindClanUser(name) ?? new BattleNetClanUser(name, 0, 0, "");
            con.ClanList?.Remove(user);
            con.PassClanEvent(BattleNetPacketID.SID_CLANMEMBERREMOVED, user);
        }

        /// <summary>
        /// A member's rank, online status or location changed, or a member joined.
        /// </summary>
        void Handle_0x7F(DataReader dr)
        {
            var user = new BattleNetClanUser(dr.ReadCString(), dr.ReadByte(), dr.ReadByte(), dr.ReadCString());
            var list = con.ClanList ?? (con.ClanList = new List<BattleNetClanUser>());
            int index = list.IndexOf(FindClanUser(user.Name));
            if (index < 0)
                list.Add(user);
            else
                list[index] = user;
            con.PassClanEvent(BattleNetPacketID.SID_CLANMEMBERSTATUSCHANGE, user);
        }

        /// <summary>
        /// The bot's own rank changed: o[0] its clan entry, o[1] the old rank, o[2] who changed it.
        /// </summary>
        void Handle_0x81(DataReader dr)
        {
            var old = (BattleNetClanRank)dr.ReadByte();
            var rank = (BattleNetClanRank)dr.ReadByte();
            var me = FindClanUser(con.Settings.username) ?? new BattleNetClanUser(con.Settings.username, 0, 1, con.CurrentChannel);
            me.Rank = rank;
            con.PassClanEvent(BattleNetPacketID.SID_CLANMEMBERRANKCHANGE, me, old, dr.ReadCString());
        }
        #endregion
    }
}
