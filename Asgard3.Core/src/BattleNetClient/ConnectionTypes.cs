/*
 * Declares the shared vocabulary of the Battle.net client: numeric enums for realm, BNLS and proxy
 * protocol codes and for user, socket and Warden states, plus the queue and Warden interfaces and
 * the two delegates the queue's events use. Nothing here runs. Every enum except SocketAction
 * gives each member an explicit value, so casting a received byte or int to one of these types
 * yields the named member directly.
 */
using System;
using System.Windows.Forms;

namespace Asgard3.Core.BattleNetClient
 {
     /// <summary>
     /// The explicit codes let a received realm message ID be cast straight to this enum; an ID not
     /// listed still casts without error, but to an unnamed value, so a switch over it should keep
     /// a default branch.
     /// </summary>
     public enum BattleNetRealmID
     {
            MCP_STARTUP = 0x01,
            MCP_CHARCREATE = 0x02,
            MCP_CREATEGAME = 0x03,
            MCP_JOINGAME = 0x04,
            MCP_GAMELIST = 0x05,
            MCP_GAMEINFO = 0x06,
            MCP_CHARLOGON = 0x07,
            MCP_CHARDELETE = 0x0a,
            MCP_REQUESTLADDERDATA = 0x11,
            MCP_MOTD = 0x12,
            MCP_CANCELGAMECREATE = 0x13,
            MCP_CREATEQUEUE = 0x14,
            MCP_CHARLIST = 0x17,
            MCP_CHARUPGRADE = 0x18,
            MCP_CHARLIST2 = 0x19,
     }

     /// <summary>
     /// Each member except Normal is a single bit, so a user's flags combine with |:
     /// Channel_Operator | Speaker is 0x06, and HasFlag(Speaker) on it is true. Because Normal is
     /// 0, HasFlag(Normal) is true for every value, so test for Normal by equality instead.
     /// </summary>
     [FlagsAttribute]
     public enum BattleNetUserFlags
     {
            Normal = 0x00,
            Blizzard_Representative = 0x01,
            Channel_Operator = 0x02,
            Speaker = 0x04,
            Battle_net_Administrator = 0x08,
            No_UDP_Support = 0x10,
            Squelched = 0x20,
            Special_Guest = 0x40,
            WCG_Official = 0x1000,
            GF_Official = 0x100000,
            GF_Player = 0x200000,
            PGL_Player = 0x2000000,
     }

     /// <summary>
     /// IDs are explicit and not contiguous (0x14 is followed by 0x18), so casting a byte that
     /// falls in a gap gives an unnamed value rather than an error.
     /// </summary>
     public enum BnlsPacketID{
            BNLS_NULL = 0x00,
            BNLS_CDKEY = 0x01,
            BNLS_LOGONCHALLENGE = 0x02,
            BNLS_LOGONPROOF = 0x03,
            BNLS_CREATEACCOUNT = 0x04,
            BNLS_CHANGECHALLENGE = 0x05,
            BNLS_CHANGEPROOF = 0x06,
            BNLS_UPGRADECHALLENGE = 0x07,
            BNLS_UPGRADEPROOF = 0x08,
            BNLS_VERSIONCHECK = 0x09,
            BNLS_CONFIRMLOGON = 0x0a,
            BNLS_HASHDATA = 0x0b,
            BNLS_CDKEY_EX = 0x0c,
            BNLS_CHOOSENLSREVISION = 0x0d,
            BNLS_AUTHORIZE = 0x0E,
            BNLS_AUTHORIZEPROOF = 0x0F,
            BNLS_REQUESTVERSIONBYTE = 0x10,
            BNLS_VERIFYSERVER = 0x11,
            BNLS_RESERVESERVERSLOTS = 0x12,
            BNLS_SERVERLOGONCHALLENGE = 0x13,
            BNLS_SERVERLOGONPROOF = 0x14,
            BNLS_VERSIONCHECKEX = 0x18,
            BNLS_VERSIONCHECKEX2 = 0x1A,
            BNLS_Warden = 0x7D,
      }
     

     /// <summary>
     /// Numbering starts at 1, so default(ConnectionType) is 0, which names no member; an unset
     /// field of this type matches no case.
     /// </summary>
     public enum ConnectionType
     {
         Hashes =  0x01,
         BNLS = 0x02,
         EMNet = 0x03,
         EMNet_BNLS = 0x04,
     }

     public enum CookieType
     {
        BattleNetProfile = 0x00,
     }

     /// <summary>
     /// The byte[] taken by EnqueuePacket matches the argument of PacketReady, and the string taken
     /// by Enqueue matches that of MessageReady, so packets and text go through separate paths.
     /// </summary>
     public interface IQueue
     {
         void EnqueuePacket(byte[] data);
        void Enqueue(string message);

         void ClearQueue();

        event QueuedMessageReadyCallback MessageReady;
        event QueuedPacketReadyCallback PacketReady;


        int QueueCount();
     }

     /// <summary>
     /// Initialize takes an int seed and reports success as a bool, ProcessData takes raw bytes,
     /// and UnInitialize takes nothing; the interface itself enforces no call order.
     /// </summary>
     public interface IWarden
     {
         bool Initialize( int seed );
         void ProcessData(byte[] data);
         void UnInitialize();
     }

     /// <summary>
     /// Values start at 0, so default(ProxyType) is HTTP.
     /// </summary>
     public enum ProxyType
     {
         HTTP = 0,
         Socks4 = 1,
         Socks5 = 2,
     }

     public delegate void QueuedMessageReadyCallback(string message);
     public delegate void QueuedPacketReadyCallback(byte[] data);

     /// <summary>
     /// These are the SOCKS5 address-type bytes, so a member can be written into a request as a
     /// single byte.
     /// </summary>
     public enum SOCKS5AddressType
     {
         IPv4 = 0x01,
         Domain = 0x03,
         IPv6 = 0x04
     }

     public enum SOCKS5AuthMethods
     {
         None = 0x00,
         GSSAPI = 0x01,
         UserPass = 0x02,
         ChallengeHandshake = 0x03,
         ChallengeResponse = 0x05,
         SSL = 0x06,
         NDS = 0x07,
         MultiAuthFramework = 0x08
     }

     /// <summary>
     /// Handshake is 0 and Complete is 8, so default(SOCKS5ConnectState) is Handshake, and states
     /// compare in step order, e.g. Request (7) &lt; Complete (8).
     /// </summary>
     public enum SOCKS5ConnectState
     {
         Handshake = 0x00,
         Authentication = 0x01,
         Authentication2 = 0x02,
         Authentication3 = 0x03,
         Authentication4 = 0x04,
         Authentication5 = 0x05,
         Authentication6 = 0x06,
         Request = 0x07,
         Complete = 0x08
     }

     /// <summary>
     /// Granted is 0, the SOCKS5 success code; each non-zero reply code listed here names a failure
     /// reason.
     /// </summary>
     public enum SOCKS5Status
     {
         Granted = 0x00,
         Failure = 0x01,
         NotAllowedByRuleset = 0x02,
         NetworkUnreachable = 0x03,
         HostUnreachable = 0x04,
         RefusedByDestination = 0x05,
         TTLExpired = 0x06,
         CommandNotSupported = 0x07,
         AddressNotSupported = 0x08,
     }

     public enum ServiceType
     {
         BNLS = 0x01,
         BNET = 0x02,
         REALM = 0x03,
         SOV = 0x04,
         PROXY = 0x05,
         Core = 0x06,
     }



     /// <summary>
     /// No explicit values: Sending is 0 and Receiving is 1.
     /// </summary>
     public enum SocketAction
     {
         Sending,
         Receiving
     }

     /// <summary>
     /// Starts at 1, so 0 names no event.
     /// </summary>
     public enum SocketEvent
     {
         Connecting = 0x01,
         Connected = 0x02,
         Disconnected = 0x03,
         Error = 0x04,
         Bind = 0x05,
         Timeout = 0x06,
         LoggedOn = 0x07,
         LogonFailure = 0x08
     }

     /// <summary>
     /// Runs from 0 to 6 without gaps, so a member can index a seven-entry array.
     /// </summary>
     public enum WardenID
     {
         STAR = 0,
         SEXP = 1,
         W2BN = 2,
         D2DV = 3,
         D2XP = 4,
         WAR3 = 5,
         W3XP = 6
     }

     public enum WardenType
     {
         BNLS = 1,
         Internal = 2
     }
}
