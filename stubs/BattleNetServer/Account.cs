// Stand-in for the Battle.net servers (BNCS, BNLS) for tests and tries; no hash is verified.
using System;
using System.Collections.Generic;

namespace BattleNetServer
{
    /// <summary>Password change and reset, e-mail registration and the warden request.</summary>
    internal sealed partial class Chat
    {
        private readonly Dictionary<string, string> emails = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        partial void RegisterAccount()
        {
            On(0x31, 2, (client, r) => // SID_CHANGEPASSWORD: tokens, old and new password hashes, account
            {
                r.Bytes(48);
                string account = FindAccount(r.String());
                server.AddLog("BNCS change password " + account + ": " + (account != null ? "changed" : "no such account"));
                client.Send(0x31, new PacketWriter().UInt32(account != null ? 1u : 0u));
            });
            On(0x55, 2, (client, r) => // SID_AUTH_ACCOUNTCHANGE: client key, account
            {
                r.Bytes(32);
                client.PendingChange = FindAccount(r.String());
                client.Send(0x55, new PacketWriter().UInt32(client.PendingChange != null ? 0u : 1u).Bytes(Util.RandomBytes(64)));
            });
            On(0x56, 2, (client, r) => // SID_AUTH_ACCOUNTCHANGEPROOF: old password proof, new salt and verifier
            {
                server.AddLog("BNCS change password " + client.PendingChange + ": " + (client.PendingChange != null ? "changed" : "no such account"));
                client.Send(0x56, new PacketWriter().UInt32(client.PendingChange != null ? 0u : 2u).Bytes(Util.RandomBytes(20)));
            });
            On(0x5A, 2, (client, r) => server.AddLog("BNCS reset password " + r.String() + " " + r.String()));
            On(0x59, 3, (client, r) =>
            {
                string email = r.String();
                emails[client.AccountName] = email;
                server.AddLog("BNCS set email " + client.AccountName + " " + email);
            });
            On(0x5E, 3, (client, r) => server.AddLog("BNCS warden answer from " + client.Name + ": " + BitConverter.ToString(r.Bytes(20))));
            LoggedOn += client =>
            {
                // An account without an address is asked for one.
                if (!emails.ContainsKey(client.AccountName))
                {
                    client.Send(0x59, new PacketWriter());
                }
                if (server.Warden)
                {
                    client.Send(0x5E, new PacketWriter().Bytes(Util.RandomBytes(16)));
                }
            };
        }
    }
}
