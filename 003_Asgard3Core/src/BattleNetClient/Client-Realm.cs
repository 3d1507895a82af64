using System.Collections.Generic;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// The realm (MCP) connection of the Diablo II products.
    /// </summary>
    public partial class BattleNetClient
    {
        public bool IsRealmConnected { get; set; }

        public void SelectRealm(string realm)
        {
        }

        public void RealmReconnect()
        {
        }

        public void RealmRepickCharacter()
        {
        }
    }

    internal partial class ParseBNCS
    {
        /// <summary>
        /// Starts the realm logon after the account logon; false when the profile logs on without
        /// a realm, and the client enters chat at once.
        /// </summary>
        bool StartRealmLogon()
        {
            return false;
        }
    }
}
