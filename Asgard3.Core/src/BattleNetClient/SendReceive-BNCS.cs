using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Asgard3.Core.Plugin;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// The BNCS messages of the logon (version check, CD keys, account) and of chat. The hashing
    /// the logon needs is asked of the BNLS server.
    /// </summary>
    internal partial class ParseBNCS
    {
        BattleNetClient con;
        Dictionary<BattleNetPacketID, ParseCallback> BNCS = new Dictionary<BattleNetPacketID, ParseCallback>();

        int serverToken;
        int clientToken;
        int wardenSeed;
        bool triedCreate;
        bool wardenReady;

        public ParseBNCS(BattleNetClient con)
        {
            this.con = con;
            BNCS.Add(BattleNetPacketID.SID_NULL, dr => { });
            BNCS.Add(BattleNetPacketID.SID_PING, Handle_0x25);
            BNCS.Add(BattleNetPacketID.SID_AUTH_INFO, Handle_0x50);
            BNCS.Add(BattleNetPacketID.SID_AUTH_CHECK, Handle_0x51);
            BNCS.Add(BattleNetPacketID.SID_LOGONRESPONSE2, Handle_0x3A);
            BNCS.Add(BattleNetPacketID.SID_CREATEACCOUNT2, Handle_0x3D);
            BNCS.Add(BattleNetPacketID.SID_AUTH_ACCOUNTLOGON, Handle_0x53);
            BNCS.Add(BattleNetPacketID.SID_AUTH_ACCOUNTLOGONPROOF, Handle_0x54);
            BNCS.Add(BattleNetPacketID.SID_AUTH_ACCOUNTCREATE, Handle_0x52);
            BNCS.Add(BattleNetPacketID.SID_ENTERCHAT, Handle_0x0A);
            BNCS.Add(BattleNetPacketID.SID_CHATEVENT, Handle_0x0F);
            BNCS.Add(BattleNetPacketID.SID_CHANGEPASSWORD, dr => PasswordChangeResult(dr.ReadInt32() != 0));
            BNCS.Add(BattleNetPacketID.SID_AUTH_ACCOUNTCHANGE, Handle_0x55);
            BNCS.Add(BattleNetPacketID.SID_AUTH_ACCOUNTCHANGEPROOF, dr => PasswordChangeResult(dr.ReadInt32() == 0));
            BNCS.Add(BattleNetPacketID.SID_SETEMAIL, Handle_0x59);
            BNCS.Add(BattleNetPacketID.SID_WARDEN, Handle_0x5E);
            RegisterSocial();
            RegisterRealm();
        }

        /// <summary>
        /// The feature files (partial ParseBNCS) add their handlers to BNCS here.
        /// </summary>
        partial void RegisterSocial();
        partial void RegisterRealm();
        partial void EnteredChatSocial();

        /// <summary>
        /// Swaps in a handler for a message id and returns the one it replaced, or null.
        /// </summary>
        public ParseCallback OverrideCallback(BattleNetPacketID id, ParseCallback pc)
        {
            ParseCallback old;
            BNCS.TryGetValue(id, out old);
            BNCS[id] = pc;
            return old;
        }

        /// <summary>
        /// Takes a whole packet, header included, and hands its body to the message's handler.
        /// </summary>
        public void Process(byte[] packet)
        {
            var dr = new DataReader(packet);
            dr.Seek(4);
            ParseCallback pc;
            if (BNCS.TryGetValue((BattleNetPacketID)packet[1], out pc))
                pc(dr);
        }

        #region Products
        /// <summary>
        /// The product's four-letter code, its BNLS product id and how many CD keys it logs on with.
        /// </summary>
        internal static void Product(BattleNetGame game, out string code, out int bnlsId, out int keys)
        {
            game = ConnectionFunctions.ConvertGameToProductValue(game);
            code = game.ToString();
            bnlsId = Array.IndexOf(BnlsProducts, code) + 1;
            keys = game == BattleNetGame.D2XP || game == BattleNetGame.W3XP ? 2 : 1;
        }

        /// <summary>
        /// The BNLS product ids, from 1, in their order.
        /// </summary>
        static readonly string[] BnlsProducts = { "STAR", "SEXP", "W2BN", "D2DV", "D2XP", "JSTR", "WAR3", "W3XP" };

        bool IsNls
        {
            get
            {
                string code; int id, keys;
                Product(con.Settings.client, out code, out id, out keys);
                return code == "WAR3" || code == "W3XP";
            }
        }
        #endregion

        #region Logon
        public void SendAuthInfo()
        {
            string code; int bnlsId, keys;
            Product(con.Settings.client, out code, out bnlsId, out keys);
            int verbyte = con.Settings.verbyte;
            if (verbyte == 0)
            {
                var req = new DataBuffer();
                req.InsertInt32(bnlsId);
                var dr = con.BnlsRequest(BnlsPacketID.BNLS_REQUESTVERSIONBYTE, req);
                dr.ReadInt32();
                verbyte = dr.ReadInt32();
            }
            var o = new DataBuffer();
            o.InsertInt32(0);                   // protocol
            o.InsertInt32(0x49583836);          // platform IX86
            o.InsertInt32((int)ConnectionFunctions.ConvertGameToProductValue(con.Settings.client));
            o.InsertInt32(verbyte);
            o.InsertInt32(0);                   // product language
            o.InsertInt32(0);                   // local IP
            o.InsertInt32((int)-TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes);
            o.InsertInt32(1033);                // locale
            o.InsertInt32(1033);                // language
            o.InsertCString("USA");
            o.InsertCString("United States");
            con.SendBnetPacket(BattleNetPacketID.SID_AUTH_INFO, o);
        }

        void Handle_0x25(DataReader dr)
        {
            var o = new DataBuffer();
            o.InsertInt32(dr.ReadInt32());
            con.SendBnetPacket(BattleNetPacketID.SID_PING, o);
        }

        void Handle_0x50(DataReader dr)
        {
            string code; int bnlsId, keys;
            Product(con.Settings.client, out code, out bnlsId, out keys);
            dr.ReadInt32();                     // logon type
            serverToken = dr.ReadInt32();
            dr.ReadInt32();                     // UDP value
            long filetime = dr.ReadInt64();
            string mpq = dr.ReadCString();
            string formula = dr.ReadCString();

            var req = new DataBuffer();
            req.InsertInt32(bnlsId);
            req.InsertInt32(0);
            req.InsertInt32(serverToken);       // cookie
            req.InsertInt64(filetime);
            req.InsertCString(mpq);
            req.InsertCString(formula);
            var vc = con.BnlsRequest(BnlsPacketID.BNLS_VERSIONCHECKEX2, req);
            if (vc.ReadInt32() == 0)
            {
                con.PassLogonEvent(BattleNetLoginEventID.VersionCheckFailed, mpq);
                con.LogonFinished(false);
                return;
            }
            int version = vc.ReadInt32();
            int checksum = vc.ReadInt32();
            string exeInfo = vc.ReadCString();

            var cdkeys = new[] { con.Settings.cdkey1, con.Settings.cdkey2 }.Take(keys).ToList();
            var o = new DataBuffer();
            var keyData = new DataBuffer();
            clientToken = new Random().Next();
            var kr = new DataBuffer();
            kr.InsertInt32(serverToken);        // cookie
            kr.InsertByte((byte)cdkeys.Count);
            kr.InsertInt32(1);                  // one client token for every key
            kr.InsertInt32(serverToken);
            foreach (var key in cdkeys)
                kr.InsertCString(key);
            var cd = con.BnlsRequest(BnlsPacketID.BNLS_CDKEY_EX, kr);
            cd.ReadInt32();
            cd.ReadByte();
            int good = cd.ReadByte();
            cd.ReadInt32();
            if (good != cdkeys.Count)
            {
                con.PassLogonEvent(BattleNetLoginEventID.CDKeyInvalid, "The CD key could not be hashed.");
                con.LogonFinished(false);
                return;
            }
            for (int i = 0; i < cdkeys.Count; i++)
            {
                clientToken = cd.ReadInt32();
                keyData.InsertByteArray(cd.ReadByteArray(36));
            }
            // The first key's public value seeds the warden.
            if (cdkeys.Count > 0)
                wardenSeed = BitConverter.ToInt32(keyData.GetData(), 8);

            o.InsertInt32(clientToken);
            o.InsertInt32(version);
            o.InsertInt32(checksum);
            o.InsertInt32(cdkeys.Count);
            o.InsertInt32(0);                   // spawn
            o.InsertByteArray(keyData.GetData());
            o.InsertCString(exeInfo);
            o.InsertCString(con.Settings.cdkeyowner);
            con.SendBnetPacket(BattleNetPacketID.SID_AUTH_CHECK, o);
        }

        void Handle_0x51(DataReader dr)
        {
            int result = dr.ReadInt32();
            string info = dr.ReadCString();
            switch (result)
            {
                case 0x000:
                    con.PassLogonEvent(BattleNetLoginEventID.VersionCheckPassed, info);
                    triedCreate = false;
                    if (con.Settings.ResetPassword)
                        SendPasswordReset();
                    if (con.Settings.ChangePassword && !string.IsNullOrEmpty(con.Settings.NewPassword))
                        SendPasswordChange();
                    else
                        SendAccountLogon();
                    return;
                case 0x100:
                case 0x101:
                case 0x102:
                    con.PassLogonEvent(BattleNetLoginEventID.VersionCheckFailed, info);
                    break;
                case 0x201:
                case 0x211:
                    con.PassLogonEvent(BattleNetLoginEventID.CDKeyInUse, info);
                    break;
                case 0x202:
                case 0x212:
                    con.PassLogonEvent(BattleNetLoginEventID.CDKeyBanned, info);
                    break;
                default:
                    con.PassLogonEvent(BattleNetLoginEventID.CDKeyInvalid, info);
                    break;
            }
            con.LogonFinished(false);
        }

        void SendAccountLogon()
        {
            var o = new DataBuffer();
            if (IsNls)
            {
                o.InsertByteArray(NlsRequest(BnlsPacketID.BNLS_LOGONCHALLENGE, 32));
                o.InsertCString(con.Settings.username);
                con.SendBnetPacket(BattleNetPacketID.SID_AUTH_ACCOUNTLOGON, o);
                return;
            }
            o.InsertInt32(clientToken);
            o.InsertInt32(serverToken);
            o.InsertByteArray(HashPassword(con.Settings.password, true));
            o.InsertCString(con.Settings.username);
            con.SendBnetPacket(BattleNetPacketID.SID_LOGONRESPONSE2, o);
        }

        /// <summary>
        /// Asks the server to mail a new password to the profile's address; asked once.
        /// </summary>
        void SendPasswordReset()
        {
            var o = new DataBuffer();
            o.InsertCString(con.Settings.username);
            o.InsertCString(con.Settings.email);
            con.SendBnetPacket(BattleNetPacketID.SID_RESETPASSWORD, o);
            con.Settings.ResetPassword = false;
            con.PassLogonEvent(BattleNetLoginEventID.PasswordReset, con.Settings.email);
            con.PassSaveEvent();
        }

        /// <summary>
        /// Changes the password to NewPassword in place of the logon; the logon follows with the
        /// new one.
        /// </summary>
        void SendPasswordChange()
        {
            var o = new DataBuffer();
            if (IsNls)
            {
                var req = new DataBuffer();
                req.InsertCString(con.Settings.username);
                req.InsertCString(con.Settings.password);
                req.InsertCString(con.Settings.NewPassword);
                o.InsertByteArray(con.BnlsRequest(BnlsPacketID.BNLS_CHANGECHALLENGE, req).ReadByteArray(32));
                o.InsertCString(con.Settings.username);
                con.SendBnetPacket(BattleNetPacketID.SID_AUTH_ACCOUNTCHANGE, o);
                return;
            }
            o.InsertInt32(clientToken);
            o.InsertInt32(serverToken);
            o.InsertByteArray(HashPassword(con.Settings.password, true));
            o.InsertByteArray(HashPassword(con.Settings.NewPassword, false));
            o.InsertCString(con.Settings.username);
            con.SendBnetPacket(BattleNetPacketID.SID_CHANGEPASSWORD, o);
        }

        void Handle_0x55(DataReader dr)
        {
            if (dr.ReadInt32() != 0)
            {
                PasswordChangeResult(false);
                return;
            }
            var req = new DataBuffer();
            req.InsertByteArray(dr.ReadByteArray(64));  // salt and server key
            var o = new DataBuffer();
            o.InsertByteArray(con.BnlsRequest(BnlsPacketID.BNLS_CHANGEPROOF, req).ReadByteArray(84));
            con.SendBnetPacket(BattleNetPacketID.SID_AUTH_ACCOUNTCHANGEPROOF, o);
        }

        /// <summary>
        /// A changed password goes into the profile, which the program is asked to save, and the
        /// logon goes on with it.
        /// </summary>
        void PasswordChangeResult(bool changed)
        {
            if (!changed)
            {
                con.PassLogonEvent(BattleNetLoginEventID.PasswordChangeFailed, con.Settings.username);
                con.LogonFinished(false);
                return;
            }
            con.Settings.password = con.Settings.NewPassword;
            con.Settings.ChangePassword = false;
            con.PassLogonEvent(BattleNetLoginEventID.PasswordChanged, con.Settings.username);
            con.PassSaveEvent();
            SendAccountLogon();
        }

        /// <summary>
        /// The server asks for an e-mail address; the profile's is registered when it has one.
        /// </summary>
        void Handle_0x59(DataReader dr)
        {
            if (string.IsNullOrEmpty(con.Settings.email))
                return;
            var o = new DataBuffer();
            o.InsertCString(con.Settings.email);
            con.SendBnetPacket(BattleNetPacketID.SID_SETEMAIL, o);
            con.PassLogonEvent(BattleNetLoginEventID.EmailRegistered, con.Settings.email);
        }

        /// <summary>
        /// Warden requests go to the BNLS server's warden service, or to WardenHandler with
        /// Internal; BNLS's answers go back to the server.
        /// </summary>
        void Handle_0x5E(DataReader dr)
        {
            byte[] data = dr.ReadByteArray(dr.Length - dr.Position);
            if (con.Settings.warden == WardenType.Internal)
            {
                if (con.WardenHandler == null)
                    return;
                if (!wardenReady)
                    wardenReady = con.WardenHandler.Initialize(wardenSeed);
                if (wardenReady)
                    con.WardenHandler.ProcessData(data);
                return;
            }
            var req = new DataBuffer();
            if (!wardenReady)
            {
                req.InsertByte(0);              // seed the session
                req.InsertInt32(serverToken);
                req.InsertInt32((int)ConnectionFunctions.ConvertGameToProductValue(con.Settings.client));
                req.InsertInt16(4);
                req.InsertInt32(wardenSeed);
                con.BnlsRequest(BnlsPacketID.BNLS_Warden, req);
                wardenReady = true;
                req = new DataBuffer();
            }
            req.InsertByte(1);                  // handle a packet
            req.InsertInt32(serverToken);
            req.InsertInt16((short)data.Length);
            req.InsertByteArray(data);
            var answer = con.BnlsRequest(BnlsPacketID.BNLS_Warden, req);
            answer.Seek(5);
            if (answer.ReadByte() != 0)
                return;
            var o = new DataBuffer();
            o.InsertByteArray(answer.ReadByteArray(answer.ReadInt16()));
            con.SendBnetPacket(BattleNetPacketID.SID_WARDEN, o);
        }

        /// <summary>
        /// The old-style password hash: single for account creation, double (with both tokens)
        /// for the logon.
        /// </summary>
        byte[] HashPassword(string text, bool twice)
        {
            byte[] password = Encoding.ASCII.GetBytes((text ?? "").ToLower());
            var req = new DataBuffer();
            req.InsertInt32(password.Length);
            req.InsertInt32(twice ? 2 : 0);
            req.InsertByteArray(password);
            if (twice)
            {
                req.InsertInt32(clientToken);
                req.InsertInt32(serverToken);
            }
            return con.BnlsRequest(BnlsPacketID.BNLS_HASHDATA, req).ReadByteArray(20);
        }

        byte[] NlsRequest(BnlsPacketID id, int answerLength)
        {
            var req = new DataBuffer();
            req.InsertCString(con.Settings.username);
            req.InsertCString(con.Settings.password);
            return con.BnlsRequest(id, req).ReadByteArray(answerLength);
        }

        /// <summary>
        /// An account that does not exist is created once, then the logon is tried again.
        /// </summary>
        void AccountMissing()
        {
            if (triedCreate)
            {
                con.PassLogonEvent(BattleNetLoginEventID.AccountDoesNotExist, con.Settings.username);
                con.LogonFinished(false);
                return;
            }
            triedCreate = true;
            con.PassLogonEvent(BattleNetLoginEventID.AccountDoesNotExist, "Creating the account " + con.Settings.username + "...");
            var o = new DataBuffer();
            if (IsNls)
            {
                o.InsertByteArray(NlsRequest(BnlsPacketID.BNLS_CREATEACCOUNT, 64));
                o.InsertCString(con.Settings.username);
                con.SendBnetPacket(BattleNetPacketID.SID_AUTH_ACCOUNTCREATE, o);
                return;
            }
            o.InsertByteArray(HashPassword(con.Settings.password, false));
            o.InsertCString(con.Settings.username);
            con.SendBnetPacket(BattleNetPacketID.SID_CREATEACCOUNT2, o);
        }

        void AccountCreated(int status, string info)
        {
            if (status != 0)
            {
                con.PassLogonEvent(BattleNetLoginEventID.AccountCreateFailed, string.Format("0x{0:x2} {1}", status, info));
                con.LogonFinished(false);
                return;
            }
            con.PassLogonEvent(BattleNetLoginEventID.AccountCreated, con.Settings.username);
            SendAccountLogon();
        }

        void LogonResult(int status, string info)
        {
            switch (status)
            {
                case 0:
                    con.PassLogonEvent(BattleNetLoginEventID.LoginSuccess, con.Settings.username);
                    if (!StartRealmLogon())
                        SendEnterChat("");
                    return;
                case 1:
                    AccountMissing();
                    return;
                case 6:
                    con.PassLogonEvent(BattleNetLoginEventID.AccountClosed, info);
                    break;
                default:
                    con.PassLogonEvent(BattleNetLoginEventID.InvalidPassword, info);
                    break;
            }
            con.LogonFinished(false);
        }

        /// <summary>
        /// Enters chat with the statstring (a realm character's, or empty).
        /// </summary>
        internal void SendEnterChat(string statstring)
        {
            var o = new DataBuffer();
            o.InsertCString(con.Settings.username);
            o.InsertCString(statstring);
            con.SendBnetPacket(BattleNetPacketID.SID_ENTERCHAT, o);
        }

        void Handle_0x3A(DataReader dr)
        {
            LogonResult(dr.ReadInt32(), dr.ReadCString());
        }

        void Handle_0x3D(DataReader dr)
        {
            AccountCreated(dr.ReadInt32(), dr.ReadCString());
        }

        void Handle_0x52(DataReader dr)
        {
            AccountCreated(dr.ReadInt32(), "");
        }

        void Handle_0x53(DataReader dr)
        {
            int status = dr.ReadInt32();
            if (status != 0)
            {
                LogonResult(status, "");
                return;
            }
            var req = new DataBuffer();
            req.InsertByteArray(dr.ReadByteArray(64));  // salt and server key
            var o = new DataBuffer();
            o.InsertByteArray(con.BnlsRequest(BnlsPacketID.BNLS_LOGONPROOF, req).ReadByteArray(20));
            con.SendBnetPacket(BattleNetPacketID.SID_AUTH_ACCOUNTLOGONPROOF, o);
        }

        void Handle_0x54(DataReader dr)
        {
            int status = dr.ReadInt32();
            dr.ReadByteArray(20);
            LogonResult(status == 0 ? 0 : 2, dr.ReadCString());
        }

        void Handle_0x0A(DataReader dr)
        {
            con.EnteredChat(dr.ReadCString());
            con.PassLogonEvent(BattleNetLoginEventID.EnteredChat, con.UniqueUserName);
            con.LogonFinished(true);
            string home = con.Settings.homechannel;
            // Without a home channel the server places the bot in its product's channel.
            JoinChannel(string.IsNullOrEmpty(home) ? 1 : 2, string.IsNullOrEmpty(home) ? "Asgard3" : home);
            EnteredChatSocial();
        }
        #endregion

        #region Chat
        void JoinChannel(int flags, string channel)
        {
            var o = new DataBuffer();
            o.InsertInt32(flags);
            o.InsertCString(channel);
            con.RequestedChannel = channel;
            con.SendBnetPacket(BattleNetPacketID.SID_JOINCHANNEL, o);
        }

        /// <summary>
        /// Every chat event carries o[0] the UserItem, o[1] the message, o[2] whether the user is
        /// filtered and o[3] the text; a whisper sent carries the BattleNetFormatUser, and a
        /// channel joined its BattleNetChannelFlags in o[1] and its name in o[3].
        /// </summary>
        void Handle_0x0F(DataReader dr)
        {
            var evt = (BattleNetChatEventID)dr.ReadInt32();
            var flags = (BattleNetUserFlags)dr.ReadInt32();
            int ping = dr.ReadInt32();
            dr.Seek(12);                        // IP, account number, registration authority
            string name = dr.ReadCString();
            string text = dr.ReadCString();
            var user = new BattleNetFormatUser(name, ping, flags, DataBuffer.Latin1.GetBytes(text));
            UserItem item;

            switch (evt)
            {
                case BattleNetChatEventID.ShowUser:
                case BattleNetChatEventID.Join:
                    item = con.UserList.Add(user);
                    con.UpdateOperator(user);
                    con.PassChatEvent(evt, item, text, item.IsFiltered, text);
                    break;
                case BattleNetChatEventID.UserFlags:
                    item = con.UserList.Find(name);
                    if (item == null)
                        item = con.UserList.Add(user);
                    item.User.Flags = flags;
                    item.User.Ping = ping;
                    item.LastFlagUpdate = DateTime.Now.Ticks;
                    con.UpdateOperator(item.User);
                    con.PassChatEvent(evt, item, text, item.IsFiltered, text);
                    break;
                case BattleNetChatEventID.Leave:
                    item = con.UserList.Remove(name) ?? new UserItem(user);
                    con.PassChatEvent(evt, item, text, item.IsFiltered, text);
                    break;
                case BattleNetChatEventID.Talk:
                case BattleNetChatEventID.Emote:
                    item = con.UserList.Find(name) ?? con.UserList.Add(user);
                    item.LastMessageTime = DateTime.Now;
                    bool filtered = IsSpam(item, text);
                    if (filtered)
                        con.PassUserFiltered(item);
                    con.PassChatEvent(evt, item, text, filtered, text);
                    break;
                case BattleNetChatEventID.Whisper:
                    item = con.UserList.Find(name) ?? new UserItem(user);
                    con.PassChatEvent(evt, item, text, item.IsFiltered, text);
                    break;
                case BattleNetChatEventID.WhisperSent:
                    con.PassChatEvent(evt, user, text, false, text);
                    break;
                case BattleNetChatEventID.ChannelJoined:
                    string home = con.Settings.homechannel, left = con.CurrentChannel;
                    con.JoinedChannel(text);
                    con.PassChatEvent(evt, null, (BattleNetChannelFlags)flags, false, text);
                    // Kicked or moved out of the home channel: back to it.
                    if (con.Settings.AutoRejoin && string.Equals(left, home, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(text, con.RequestedChannel, StringComparison.OrdinalIgnoreCase))
                        JoinChannel(2, home);
                    break;
                default:
                    con.PassChatEvent(evt, null, text, false, text);
                    break;
            }
        }

        /// <summary>
        /// A line is spam when it repeats a recent line, the same user repeats it, or it matches
        /// one of the stored patterns.
        /// </summary>
        bool IsSpam(UserItem item, string text)
        {
            bool repeated = con.Spam.CheckSpam(text);
            bool userRepeated = con.Spam.CheckSpam(item.User, text);
            return repeated || userRepeated || RegexStorage.Regexs.Any(r => r.IsMatch(text));
        }
        #endregion
    }
}
