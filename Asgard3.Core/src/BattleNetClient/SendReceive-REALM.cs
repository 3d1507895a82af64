/*
 * Sends and parses realm (MCP) messages for one BattleNetClient. SendREALMPackets writes each
 * request's fields in order into a DataBuffer and hands it to con.SendRealmPacket with its message
 * id. ParseREALM keeps a table from message id to handler; Process reads the first byte as the id,
 * logs the packet, and calls the matching handler with the reader positioned after that byte. The
 * handlers report results through con and drive the logon flow: an accepted startup leads to a
 * character list request or a direct character logon, and create or delete replies always trigger
 * a fresh character list.
 */
using Asgard3.Core.Plugin;

using System.Collections.Generic;
using System.Drawing;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    public class SendREALMPackets
    {
        BattleNetClient con;

        public SendREALMPackets(BattleNetClient con)
        {
            this.con = con;
        }

        /// <summary>
        /// Writes two ints, two raw byte arrays and a null-terminated name, all taken from con's
        /// Mcp* members, which must already be set.
        /// </summary>
        public void Send0x01()
        {
            var o = new DataBuffer();
            o.InsertInt32(con.McpCookie);
            o.InsertInt32(con.McpStatus);
            o.InsertByteArray(con.McpChunk1);
            o.InsertByteArray(con.McpChunk2);
            o.InsertCString(con.McpUniqueUsername);

            con.SendRealmPacket(BattleNetRealmID.MCP_STARTUP, o);
        }

        public void Send0x19()
        {
            var o = new DataBuffer();
            o.InsertInt32(0x8);
            con.SendRealmPacket(BattleNetRealmID.MCP_CHARLIST2, o);
        }

        public void Send0x07(string CharacterName)
        {
            var o = new DataBuffer();
            o.InsertCString(CharacterName);
            con.SendRealmPacket(BattleNetRealmID.MCP_CHARLOGON, o);
        }

        /// <summary>
        /// The reply arrives in Handle_0x02, which reports the status and then requests the
        /// character list again.
        /// </summary>
        public void CreateCharacter0x02(int Class, short Flags, string Name)
        {
            var o = new DataBuffer();
            o.InsertInt32(Class);
            o.InsertInt16(Flags);
            o.InsertCString(Name);
            con.SendRealmPacket(BattleNetRealmID.MCP_CHARCREATE, o);
        }

        public void DeleteCharacter0x0a(string Name)
        {
            var o = new DataBuffer();
            o.InsertInt16(0);
            o.InsertCString(Name);
            con.SendRealmPacket(BattleNetRealmID.MCP_CHARDELETE, o);
        }
    }

    internal class ParseREALM
    {
        BattleNetClient con;
        Dictionary<BattleNetRealmID, ParseCallback> REALM = new Dictionary<BattleNetRealmID, ParseCallback>();

        /// <summary>
        /// Replaces the handler for id and returns the one it displaced, or null if there was none;
        /// callers can keep the returned handler to restore it later.
        /// </summary>
        public ParseCallback OverrideRealmCallback(BattleNetRealmID id, ParseCallback pc)
        {
            ParseCallback pcReturn = null;
            if (REALM.ContainsKey(id))
            {
                pcReturn = REALM[id];
                REALM.Remove(id);
            }
            REALM.Add(id, pc);
            return pcReturn;
        }

        /// <summary>
        /// Removes whatever handler is registered for id without restoring the default, so Process
        /// then drops that message id; returns false when none was registered.
        /// </summary>
        public bool RemoveOverrideRealmCallback(BattleNetRealmID id, ParseCallback pc)
        {
            if (REALM.ContainsKey(id))
            {
                REALM.Remove(id);
                return true;
            }
            return false;
        }

        private void Init()
        {
            // Clear must come first because Dictionary.Add throws on a duplicate key.
            REALM.Clear();
            OverrideRealmCallback(BattleNetRealmID.MCP_STARTUP, Handle_0x01);
            REALM.Add(BattleNetRealmID.MCP_CHARLIST2, Handle_0x19);
            REALM.Add(BattleNetRealmID.MCP_CHARLOGON, Handle_0x07);
            REALM.Add(BattleNetRealmID.MCP_CHARCREATE, Handle_0x02);
            REALM.Add(BattleNetRealmID.MCP_CHARDELETE, Handle_0x0a);
        }

        public ParseREALM(BattleNetClient con)
        {
            this.con = con;
            Init();
        }

        public void Process(DataBuffer db)
        {
            var dr = new DataReader(db.GetData());
            // The id is the first byte, and handlers receive dr already past it.
            var msgid = dr.ReadByte();
            con.TextPacket(msgid, ServiceType.REALM, con.Settings.username, db.ToString(), Color.Cyan, "receiving");
            con.TextPacketV2(msgid, ServiceType.REALM, con.Settings.username, db.GetData(), Color.Cyan, "receiving");

            // Ids without a handler are logged above but otherwise ignored.
            if (REALM.ContainsKey((BattleNetRealmID)msgid))
            {
                REALM[(BattleNetRealmID)msgid](dr);
            }
        }

        void Handle_0x02(DataReader dr)
        {
            var CreationStatus = dr.ReadInt32();
            switch (CreationStatus)
            {
                case 0x00:
                    con.PassRealmInformation("Character Created.");
                    break;
                case 0x14:
                    con.PassRealmInformation("Character already exists");
                    break;
                case 0x15:
                    con.PassRealmInformation("Invalid Character Name.");
                    break;
            }
            // Every status, including ones not listed, ends with the character list being
            // requested again.
            con.RealmPackets.Send0x19();
        }

        void Handle_0x19(DataReader dr) // create CharList
        {
            con.CharList = new List<CharacterItem>();

            // Moves the reader by six bytes (an int and a short) to reach the character count;
            // those fields are not used.
            dr.Seek(sizeof(int) + sizeof(short));
            int NumChars = dr.ReadInt16();

            for (int i = 0; i != NumChars; i++)
            {
                // Each entry is read as an int, a null-terminated name and a fixed 34-byte block;
                // C# evaluates the arguments left to right, which keeps that order.
                con.CharList.Add(new CharacterItem(dr.ReadInt32(), dr.ReadCString(), dr.ReadByteArray(34)));
            }

            // In auto mode the character after the saved one is chosen, wrapping to the first:
            // with 3 characters and the saved one at index 2, index becomes 3, wraps to 0, and the
            // first character is selected. If the saved name is absent, the first character is
            // used, and the list is never passed on.
            if (con.IsAutoRealm)
            {
                var c = con.CharList.Find(i => i.Name == con.Settings.SavedRealmCharacter);
                if (c != null)
                {
                    int index = con.CharList.IndexOf(c);
                    index++;

                    if (index >= NumChars)
                    {
                        index = 0;
                    }
                    if (con.CharList.Count >= index)
                    {
                        con.SelectCharacter(con.CharList[index].Name);
                        con.IsAutoRealm = false;
                        return;
                    }
                }
                if (con.CharList.Count > 0)
                {
                    con.SelectCharacter(con.CharList[0].Name);
                }
                // Cleared so that the next list reply goes to PassRealmCharList instead.
                con.IsAutoRealm = false;

                return;
            }
            con.PassRealmCharList(con.CharList);
        }

        void Handle_0x07(DataReader dr) // command confirm
        {
            var LogonStatus = dr.ReadInt32();
            // Codes other than those listed produce no message and no chat entry.
            switch (LogonStatus)
            {
                case 0x00:
                    if (con.IsAutoRealm)
                        con.PassRealmInformation("Switched to character " + con.Settings.SavedRealmCharacter + ".");
                    else
                    {
                        con.PassRealmInformation(con.Settings.SavedRealmCharacter + " Login Complete.");
                        con.IsAutoRealm = false;
                    }
                    // Logged on as the character: enter chat as it.
                    con.EnterRealmChat();
                    break;
                case 0x46:
                    con.PassRealmInformation("Character Not Found.");
                    break;
                case 0x7a:
                    con.PassRealmInformation("Character Login Failed.");
                    break;
                case 0x7b:
                    con.PassRealmInformation("Character Expired.");
                    break;
            }
        }

        void Handle_0x01(DataReader dr)
        {
            // Only the listed codes count as failures; every other value, including 0, is treated
            // as accepted.
            int type = dr.ReadInt32();
            switch (type)
            {
                case 0x02:
                case 0x0a:
                case 0x0b:
                case 0x0c:
                case 0x0d:
                    con.PassRealmInformation("Realm Unavailable: No Battle.net connection detected.");
                    break;
                case 0x7e:
                    con.PassRealmInformation("CDKey banned from realm play.");
                    break;
                case 0x7f:
                    con.PassRealmInformation("Temporary IP ban, Your connection has been temporarily restricted from this realm. Please try to log in at another time.");
                    break;
                default:
                    {
                        con.IsRealmConnected = true;

                        // In auto mode the repick path takes over and no acceptance message is
                        // shown.
                        if (con.IsAutoRealm)
                        {
                            con.RealmAutoRepickCharacter();
                            return;
                        }
                        con.PassRealmInformation("Realm Login Accepted...");
                        // With no saved character, the list is requested so one can be chosen;
                        // otherwise logon goes straight to the saved name.
                        if (string.IsNullOrEmpty(con.Settings.SavedRealmCharacter))
                        {
                            con.RealmPackets.Send0x19();
                        }
                        else
                        {
                            con.RealmPackets.Send0x07(con.Settings.SavedRealmCharacter);
                        }
                        break;
                    }
            }
        }

        void Handle_0x0a(DataReader dr) // delete character
        {
            // Unlike the other replies, the status here is a single byte.
            int status = dr.ReadByte();
            switch (status)
            {
                case 0x00:
                    con.PassRealmInformation("Character Deleted.");
                    break;
                case 0x49:
                    con.PassRealmInformation("Character doesn't exist to delete.");
                    break;
            }
            con.RealmPackets.Send0x19();
        }
    }
}
