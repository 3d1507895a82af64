using System;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// One account's connection settings, saved inside the profile (ProfileDatabase) as public
    /// fields. Every enum field starts at a defined member, so a new profile serialises.
    /// </summary>
    public class ConnectionSettings
    {
        public string username = "";
        public string password;
        public string homechannel;
        public string email;
        public string cdkeyowner;
        public string cdkey1;
        public string cdkey2;
        public string bnet_server;
        public int bnet_port = 6112;
        public string bnls_server;
        public int bnls_port = 9367;
        public int verbyte;
        public BattleNetGame client = BattleNetGame.STAR;
        public ConnectionType connectiontype = ConnectionType.BNLS;
        public BattleNetPingType pingtype = BattleNetPingType.Normal;
        public WardenType warden = WardenType.Internal;

        public bool UseProxy;
        public ProxyType ProxyType = ProxyType.HTTP;
        public string ProxyServer;
        public int ProxyPort;
        public string ProxyUsername;
        public string ProxyPassword;

        public bool Idle;
        /// <summary>
        /// Minutes between anti-idle lines.
        /// </summary>
        public int IdleTime;
        public string IdleMessage;
        public AntiIdleType IdleType = AntiIdleType.Message;

        public bool LoginRealm;
        /// <summary>
        /// Realm and character picked last; empty means ask again.
        /// </summary>
        public string SavedRealm;
        public string SavedRealmCharacter;
        public bool CycleRealmCharacters;

        public bool ChangePassword;
        public string NewPassword;
        public bool ResetPassword;
        public bool AutoRejoin;
        public string LocalIP;

        /// <summary>
        /// The channel user list; the client keeps it current and it is saved with the profile.
        /// </summary>
        public UserDatabase UserList = new UserDatabase();
    }
}
