// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries: friends, clans, profiles, news and
// message boxes, kept in memory per account.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BattleNetServer
{
    /// <summary>What the server keeps of an account: logon times, friends and the profile fields its user set.</summary>
    internal sealed class AccountRecord
    {
        public DateTime Created = DateTime.UtcNow, PreviousLogon, LastLogon, LastLogoff, Since;
        public TimeSpan Logged;
        public readonly List<string> Friends = new List<string>();
        public readonly Dictionary<string, string> Profile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class Clan
    {
        public uint Tag;
        public string Name;
        public readonly List<ClanMember> Members = new List<ClanMember>();
    }

    /// <summary>Rank 0 initiate, 1 peon, 2 grunt, 3 shaman, 4 chieftain.</summary>
    internal sealed class ClanMember
    {
        public string Name;
        public byte Rank;
        public DateTime Joined = DateTime.UtcNow;
    }

    /// <summary>A clan being founded: it is made when every invited founder has accepted.</summary>
    internal sealed class ClanCreation
    {
        public BncsClient Chief;
        public uint Cookie, Tag;
        public string Name;
        public List<string> Invited, Accepted = new List<string>();
    }

    internal sealed class ClanInvite
    {
        public BncsClient Inviter, Target;
        public uint Cookie;
        public Clan Clan;
    }

    internal sealed partial class Chat
    {
        // The real service wants more founders; two besides the chieftain keep tries short.
        private const int FoundersNeeded = 2, MaxClanMembers = 100, MaxFriends = 25;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Dictionary<string, AccountRecord> records = new Dictionary<string, AccountRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Clan> clans = new List<Clan>();
        private readonly List<ClanCreation> creations = new List<ClanCreation>();
        private readonly List<ClanInvite> invites = new List<ClanInvite>();
        private readonly uint newsTime = Unix(DateTime.UtcNow);

        partial void RegisterSocial()
        {
            On(0x0E, 4, (client, r) => SocialCommand(client, r.String()));
            On(0x65, 3, (client, r) => client.Send(0x65, FriendsList(client)));
            On(0x66, 3, (client, r) =>
            {
                int entry = r.Byte();
                List<string> friends = Record(client.AccountName).Friends;
                if (entry < friends.Count)
                {
                    client.Send(0x66, FriendData(new PacketWriter().Byte((byte)entry), client.AccountName, friends[entry], true));
                }
            });
            On(0x26, 3, (client, r) => UserData(client, r, false));
            On(0x27, 3, (client, r) => UserData(client, r, true));
            On(0x35, 3, Profile);
            On(0x46, 3, News);
            On(0x70, 3, FindCandidates);
            On(0x71, 3, InviteFounders);
            On(0x72, 3, CreationResponse);
            On(0x73, 3, Disband);
            On(0x77, 3, Invite);
            On(0x78, 3, RemoveMember);
            On(0x79, 3, InvitationResponse);
            On(0x7A, 3, RankChange);
            On(0x7D, 3, (client, r) =>
            {
                uint cookie = r.UInt32();
                Member(client.AccountName, out Clan clan);
                List<ClanMember> members = clan?.Members.OrderByDescending(m => m.Rank).ToList() ?? new List<ClanMember>();
                client.Send(0x7D, members.Aggregate(new PacketWriter().UInt32(cookie).Byte((byte)members.Count), MemberData));
            });
            On(0x82, 3, MemberInformation);
            EnteredChat += client =>
            {
                AccountRecord record = Record(client.AccountName);
                record.PreviousLogon = record.LastLogon;
                record.LastLogon = record.Since = DateTime.UtcNow;
                Presence(client, true);
            };
            Disconnected += client =>
            {
                if (client.InChat)
                {
                    AccountRecord record = Record(client.AccountName);
                    record.LastLogoff = DateTime.UtcNow;
                    record.Logged += record.LastLogoff - record.Since;
                    Presence(client, false);
                }
            };
        }

        private AccountRecord Record(string account)
        {
            if (!records.TryGetValue(account, out AccountRecord record))
            {
                records[account] = record = new AccountRecord();
            }
            return record;
        }

        private BncsClient Online(string account) => Clients.FirstOrDefault(c => c.LoggedOn && Same(c.AccountName, account));

        /// <summary>Tells the account's friends and clan that the client came online or went offline.</summary>
        private void Presence(BncsClient client, bool online)
        {
            NotifyFriends(client.AccountName);
            ClanMember member = Member(client.AccountName, out Clan clan);
            if (member != null)
            {
                if (online)
                {
                    client.Send(0x75, new PacketWriter().Byte(0).UInt32(clan.Tag).Byte(member.Rank));
                }
                StatusToClan(clan, member, online ? client : null);
            }
        }

        /// <summary>The chat commands /f (/friends) and /messagebox; any other line goes to the chat.</summary>
        private void SocialCommand(BncsClient client, string text)
        {
            string command = SplitFirst(text.StartsWith("/") ? text.Substring(1) : "", out string rest).ToLowerInvariant();
            if (command == "f" || command == "friends")
            {
                FriendCommand(client, SplitFirst(rest, out string name).ToLowerInvariant(), name);
            }
            else if (command == "messagebox")
            {
                client.Send(0x19, new PacketWriter().UInt32(0).String(rest).String("Battle.net"));
            }
            else
            {
                Command(client, text);
            }
        }

        #region Friends
        private void FriendCommand(BncsClient client, string command, string name)
        {
            string me = client.AccountName, account = FindAccount(name);
            List<string> friends = Record(me).Friends;
            int index = friends.FindIndex(f => Same(f, name));
            bool promote = command == "p" || command == "promote";
            switch (command)
            {
                case "a":
                case "add":
                    if (account == null || Same(account, me) || index >= 0 || friends.Count >= MaxFriends)
                    {
                        Error(client, account == null ? "That user does not exist." : Same(account, me) ? "You can't add yourself to your friends list."
                            : index >= 0 ? account + " is already on your friends list." : "Your friends list is full.");
                        break;
                    }
                    friends.Add(account);
                    Info(client, "Added " + account + " to your friends list.");
                    client.Send(0x67, FriendData(new PacketWriter().String(account), me, account, false));
                    NotifyFriends(me); // the mutual flag changes for the other side
                    break;
                case "r":
                case "rem":
                case "remove":
                    if (index < 0)
                    {
                        Error(client, name + " was not in your friends list.");
                        break;
                    }
                    Info(client, "Removed " + friends[index] + " from your friends list.");
                    friends.RemoveAt(index);
                    client.Send(0x68, new PacketWriter().Byte((byte)index));
                    NotifyFriends(me);
                    break;
                case "p":
                case "promote":
                case "d":
                case "demote":
                    int to = index + (promote ? -1 : 1);
                    if (index < 0 || to < 0 || to >= friends.Count)
                    {
                        Error(client, index < 0 ? name + " was not in your friends list." : "That friend can't be moved further.");
                        break;
                    }
                    string friend = friends[index];
                    friends.RemoveAt(index);
                    friends.Insert(to, friend);
                    Info(client, (promote ? "Promoted " : "Demoted ") + friend + " in your friends list.");
                    client.Send(0x69, new PacketWriter().Byte((byte)index).Byte((byte)to));
                    break;
                case "l":
                case "list":
                    Info(client, "Your friends are:");
                    for (int i = 0; i < friends.Count; i++)
                    {
                        BncsClient user = Online(friends[i]);
                        Info(client, string.Format("{0}: {1}, {2}", i + 1, friends[i], user == null ? "offline"
                            : user.Channel != null ? "using " + user.ProductName + " in the channel " + user.Channel.Name + "." : "using " + user.ProductName + "."));
                    }
                    client.Send(0x65, FriendsList(client));
                    break;
                default:
                    Error(client, "Use /f add, remove, list, promote or demote.");
                    break;
            }
        }

        private PacketWriter FriendsList(BncsClient client)
        {
            List<string> friends = Record(client.AccountName).Friends;
            return friends.Aggregate(new PacketWriter().Byte((byte)friends.Count), (w, f) => FriendData(w.String(f), client.AccountName, f, false));
        }

        /// <summary>Status (bit 0 mutual), location (0 offline, 1 not in chat, 2 in chat), product and location name;
        /// an update carries the location before the status.</summary>
        private PacketWriter FriendData(PacketWriter w, string owner, string friend, bool update)
        {
            BncsClient user = Online(friend);
            byte status = (byte)(Record(friend).Friends.Any(f => Same(f, owner)) ? 1 : 0);
            byte location = (byte)(user == null ? 0 : user.InChat ? 2 : 1);
            w = update ? w.Byte(location).Byte(status) : w.Byte(status).Byte(location);
            return w.UInt32(user == null ? 0 : user.ProductCode.Aggregate(0u, (v, c) => v << 8 | c)).String(user?.Channel?.Name ?? "");
        }

        /// <summary>Sends SID_FRIENDSUPDATE for the account to everyone online who lists it.</summary>
        private void NotifyFriends(string account)
        {
            foreach (BncsClient owner in Clients.Where(c => c.LoggedOn).ToList())
            {
                int entry = Record(owner.AccountName).Friends.FindIndex(f => Same(f, account));
                if (entry >= 0)
                {
                    owner.Send(0x66, FriendData(new PacketWriter().Byte((byte)entry), owner.AccountName, account, true));
                }
            }
        }
        #endregion

        #region Profiles, news
        /// <summary>SID_READUSERDATA (profile fields of any account, the System keys of one's own only) and
        /// SID_WRITEUSERDATA (a user sets the profile fields of its own account); one account, up to 31 keys.</summary>
        private void UserData(BncsClient client, PacketReader r, bool write)
        {
            uint accountCount = r.UInt32(), keyCount = r.UInt32(), cookie = write ? 0 : r.UInt32();
            if (accountCount > 1 || keyCount > 31)
            {
                return;
            }
            List<string> names = Enumerable.Range(0, (int)accountCount).Select(i => r.String()).ToList();
            List<string> keys = Enumerable.Range(0, (int)keyCount).Select(i => r.String()).ToList();
            var w = new PacketWriter().UInt32(accountCount).UInt32(keyCount).UInt32(cookie);
            foreach (string account in names.Select(FindAccount))
            {
                foreach (string key in keys)
                {
                    if (!write)
                    {
                        w.String(account == null ? "" : UserData(account, key, Same(account, client.AccountName)));
                    }
                    else if (Same(account, client.AccountName) && key.StartsWith("profile\\", StringComparison.OrdinalIgnoreCase))
                    {
                        Record(account).Profile[key] = r.String();
                    }
                    else
                    {
                        r.String();
                    }
                }
            }
            if (!write)
            {
                client.Send(0x26, w);
            }
        }

        private string UserData(string account, string key, bool own)
        {
            AccountRecord record = Record(account);
            switch (key.ToLowerInvariant())
            {
                case "system\\account created": return own ? FileTime(record.Created) : "";
                case "system\\last logon": return own ? FileTime(record.LastLogon) : "";
                case "system\\last logoff": return own ? FileTime(record.LastLogoff) : "";
                case "system\\time logged": return own ? ((long)record.Logged.TotalSeconds).ToString() : "";
            }
            return record.Profile.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>SID_PROFILE: description, location and clan tag of an account; status 1 for an unknown one.</summary>
        private void Profile(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            string account = FindAccount(r.String());
            var w = new PacketWriter().UInt32(cookie).Byte((byte)(account == null ? 1 : 0));
            if (account != null)
            {
                Member(account, out Clan clan);
                w.String(UserData(account, "profile\\description", false)).String(UserData(account, "profile\\location", false)).UInt32(clan?.Tag ?? 0);
            }
            client.Send(0x35, w);
        }

        /// <summary>SID_NEWS_INFO: the message of the day (timestamp 0) and the news newer than the client's newest.</summary>
        private void News(BncsClient client, PacketReader r)
        {
            uint newest = r.UInt32();
            // The news here is fixed: a greeting, and one item dated when the server started. The
            // real service sends its own message of the day and news.
            var news = new List<KeyValuePair<uint, string>>
            {
                new KeyValuePair<uint, string>(0, "Welcome to Battle.net, " + client.AccountName + "!"),
                new KeyValuePair<uint, string>(newsTime, "This server keeps friends, clans and profiles\nuntil it stops."),
            }.Where(n => n.Key == 0 || n.Key > newest).ToList();
            var w = new PacketWriter().Byte((byte)news.Count).UInt32(Unix(Record(client.AccountName).PreviousLogon)).UInt32(newsTime).UInt32(newsTime);
            client.Send(0x46, news.Aggregate(w, (writer, n) => writer.UInt32(n.Key).String(n.Value)));
        }

        private static string FileTime(DateTime time)
        {
            long value = time == default(DateTime) ? 0 : time.ToFileTimeUtc();
            return (value >> 32) + " " + (uint)value;
        }

        private static uint Unix(DateTime time) => time == default(DateTime) ? 0 : (uint)(time - Epoch).TotalSeconds;
        #endregion

        #region Clans
        private ClanMember Member(string account, out Clan clan)
        {
            clan = clans.FirstOrDefault(c => c.Members.Any(m => Same(m.Name, account)));
            return clan?.Members.First(m => Same(m.Name, account));
        }

        /// <summary>A tag is two to four letters or digits, stored in the dword's low bytes.</summary>
        private static bool ValidTag(uint tag)
        {
            string text = new string(BitConverter.GetBytes(tag).Reverse().Where(b => b != 0).Select(b => (char)b).ToArray());
            return text.Length >= 2 && text.All(c => c < 128 && char.IsLetterOrDigit(c)) && text.Aggregate(0u, (v, c) => v << 8 | c) == tag;
        }

        private PacketWriter MemberData(PacketWriter w, ClanMember member)
        {
            BncsClient user = Online(member.Name);
            return w.String(member.Name).Byte(member.Rank).Byte((byte)(user?.InChat == true ? 1 : 0)).String(user?.Channel?.Name ?? "");
        }

        /// <summary>SID_CLANMEMBERSTATUSCHANGE about the member to every online member but one.</summary>
        private void StatusToClan(Clan clan, ClanMember member, BncsClient except)
        {
            foreach (BncsClient user in clan.Members.Select(m => Online(m.Name)).Where(u => u != null && u != except))
            {
                user.Send(0x7F, MemberData(new PacketWriter(), member));
            }
        }

        private void ToClan(Clan clan, byte id, PacketWriter body) => clan.Members.ForEach(m => Online(m.Name)?.Send(id, body));

        private void FindCandidates(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32(), tag = r.UInt32();
            byte status = (byte)(Member(client.AccountName, out _) != null ? 8 : !ValidTag(tag) ? 10 : clans.Any(c => c.Tag == tag) ? 1 : 0);
            List<string> names = status != 0 || client.Channel == null ? new List<string>()
                : client.Channel.Users.Where(u => u != client && Member(u.AccountName, out _) == null).Select(u => u.AccountName).ToList();
            client.Send(0x70, names.Aggregate(new PacketWriter().UInt32(cookie).Byte(status).Byte((byte)names.Count), (w, n) => w.String(n)));
        }

        /// <summary>SID_CLANINVITEMULTIPLE: the founders must be in chat and in no clan; result 5 names those who are not.</summary>
        private void InviteFounders(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            string name = r.String();
            uint tag = r.UInt32();
            List<string> names = Enumerable.Range(0, r.Byte()).Select(i => r.String()).ToList();
            List<string> failed = names.Where(n => Online(n)?.InChat != true || Member(n, out _) != null || Same(n, client.AccountName)).ToList();
            bool refused = Member(client.AccountName, out _) != null || !ValidTag(tag) || clans.Any(c => c.Tag == tag) || name.Length == 0
                || names.Distinct(StringComparer.OrdinalIgnoreCase).Count() < FoundersNeeded;
            if (failed.Count > 0 || refused)
            {
                client.Send(0x71, failed.Aggregate(new PacketWriter().UInt32(cookie).Byte(5), (w, n) => w.String(n)));
                return;
            }
            creations.RemoveAll(c => c.Chief == client);
            var creation = new ClanCreation { Chief = client, Cookie = cookie, Tag = tag, Name = name, Invited = names.Select(n => Online(n).AccountName).Distinct().ToList() };
            creations.Add(creation);
            foreach (string founder in creation.Invited)
            {
                var w = new PacketWriter().UInt32(cookie).UInt32(tag).String(name).String(client.AccountName).Byte((byte)creation.Invited.Count);
                Online(founder).Send(0x72, creation.Invited.Aggregate(w, (writer, n) => writer.String(n)));
            }
        }

        /// <summary>A founder answers (0x06 accept, 0x04 decline); the clan is made when all have accepted.</summary>
        private void CreationResponse(BncsClient client, PacketReader r)
        {
            r.UInt32();
            uint tag = r.UInt32();
            string inviter = r.String();
            bool accepted = r.Byte() == 0x06;
            ClanCreation creation = creations.FirstOrDefault(c => c.Tag == tag && Same(c.Chief.AccountName, inviter) && c.Invited.Contains(client.AccountName));
            if (creation == null || creation.Accepted.Contains(client.AccountName))
            {
                return;
            }
            creation.Accepted.Add(client.AccountName);
            var answer = new PacketWriter().UInt32(creation.Cookie);
            if (!accepted)
            {
                creations.Remove(creation);
                creation.Chief.Send(0x71, answer.Byte(4).String(client.AccountName));
                return;
            }
            if (creation.Accepted.Count < creation.Invited.Count)
            {
                return;
            }
            creations.Remove(creation);
            if (clans.Any(c => c.Tag == tag) || creation.Invited.Concat(new[] { inviter }).Any(n => Member(n, out _) != null))
            {
                creation.Chief.Send(0x71, answer.Byte(5));
                return;
            }
            // Founders start as peons, not initiates.
            var clan = new Clan { Tag = tag, Name = creation.Name };
            clan.Members.Add(new ClanMember { Name = creation.Chief.AccountName, Rank = 4 });
            clan.Members.AddRange(creation.Invited.Select(n => new ClanMember { Name = n, Rank = 1 }));
            clans.Add(clan);
            server.AddLog("BNCS clan " + creation.Name + " created by " + inviter);
            creation.Chief.Send(0x71, answer.Byte(0));
            clan.Members.ForEach(m => Online(m.Name)?.Send(0x75, new PacketWriter().Byte(0).UInt32(tag).Byte(m.Rank)));
        }

        private void Disband(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            ClanMember me = Member(client.AccountName, out Clan clan);
            client.Send(0x73, new PacketWriter().UInt32(cookie).Byte((byte)(me?.Rank == 4 ? 0 : 7)));
            if (me?.Rank == 4)
            {
                clans.Remove(clan);
                ToClan(clan, 0x76, new PacketWriter().Byte(1));
            }
        }

        /// <summary>SID_CLANINVITATION: shamans and the chieftain invite users who are in chat and in no clan.</summary>
        private void Invite(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            string target = r.String();
            ClanMember me = Member(client.AccountName, out Clan clan);
            BncsClient user = Online(target);
            byte result = (byte)(me == null || me.Rank < 3 ? 7
                : user?.InChat != true || Member(target, out _) != null || invites.Any(i => i.Target == user) ? 5
                : clan.Members.Count >= MaxClanMembers ? 9 : 0);
            if (result != 0)
            {
                client.Send(0x77, new PacketWriter().UInt32(cookie).Byte(result));
                return;
            }
            invites.Add(new ClanInvite { Inviter = client, Target = user, Cookie = cookie, Clan = clan });
            user.Send(0x79, new PacketWriter().UInt32(cookie).UInt32(clan.Tag).String(clan.Name).String(client.AccountName));
        }

        /// <summary>The invited user answers (6 accept, 4 decline) and joins as an initiate.</summary>
        private void InvitationResponse(BncsClient client, PacketReader r)
        {
            r.UInt32();
            uint tag = r.UInt32();
            string inviter = r.String();
            bool accepted = r.Byte() == 0x06;
            ClanInvite invite = invites.FirstOrDefault(i => i.Target == client && i.Clan.Tag == tag && Same(i.Inviter.AccountName, inviter));
            if (invite == null)
            {
                return;
            }
            invites.Remove(invite);
            bool join = accepted && clans.Contains(invite.Clan) && Member(client.AccountName, out _) == null && invite.Clan.Members.Count < MaxClanMembers;
            invite.Inviter.Send(0x77, new PacketWriter().UInt32(invite.Cookie).Byte((byte)(join ? 0 : accepted ? 5 : 4)));
            if (join)
            {
                var member = new ClanMember { Name = client.AccountName, Rank = 0 };
                invite.Clan.Members.Add(member);
                client.Send(0x75, new PacketWriter().Byte(0).UInt32(tag).Byte(0));
                StatusToClan(invite.Clan, member, client);
            }
        }

        /// <summary>SID_CLANREMOVEMEMBER: a member leaves by removing itself (not the chieftain); others need a higher
        /// rank, shaman at least.</summary>
        private void RemoveMember(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            string name = r.String();
            ClanMember me = Member(client.AccountName, out Clan clan);
            ClanMember target = clan?.Members.FirstOrDefault(m => Same(m.Name, name));
            byte status = (byte)(me == null || target == null ? 1 : target == me ? (me.Rank == 4 ? 8 : 0)
                : me.Rank < 3 ? 7 : target.Rank >= me.Rank ? 8 : 0);
            client.Send(0x78, new PacketWriter().UInt32(cookie).Byte(status));
            if (status == 0)
            {
                clan.Members.Remove(target);
                Online(target.Name)?.Send(0x76, new PacketWriter().Byte(1));
                ToClan(clan, 0x7E, new PacketWriter().String(target.Name));
            }
        }

        /// <summary>SID_CLANRANKCHANGE: shamans and the chieftain set ranks below their own (peon to shaman); an
        /// initiate waits a week.</summary>
        private void RankChange(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32();
            string name = r.String();
            byte rank = r.Byte();
            ClanMember me = Member(client.AccountName, out Clan clan);
            ClanMember target = clan?.Members.FirstOrDefault(m => Same(m.Name, name));
            byte status = (byte)(me == null || target == null || target == me ? 1 : me.Rank < 3 ? 7
                : rank < 1 || rank >= me.Rank || target.Rank >= me.Rank ? 8
                : target.Rank == 0 && DateTime.UtcNow - target.Joined < TimeSpan.FromDays(7) ? 2 : 0);
            client.Send(0x7A, new PacketWriter().UInt32(cookie).Byte(status));
            if (status == 0)
            {
                byte old = target.Rank;
                target.Rank = rank;
                BncsClient user = Online(target.Name);
                user?.Send(0x81, new PacketWriter().Byte(old).Byte(rank).String(client.AccountName));
                StatusToClan(clan, target, user);
            }
        }

        private void MemberInformation(BncsClient client, PacketReader r)
        {
            uint cookie = r.UInt32(), tag = r.UInt32();
            string name = r.String();
            Clan clan = clans.FirstOrDefault(c => c.Tag == tag);
            ClanMember member = clan?.Members.FirstOrDefault(m => Same(m.Name, name));
            var w = new PacketWriter().UInt32(cookie).Byte((byte)(member == null ? 0x0C : 0));
            client.Send(0x82, member == null ? w : w.String(clan.Name).Byte(member.Rank).UInt64((ulong)member.Joined.ToFileTimeUtc()));
        }
        #endregion
    }
}
