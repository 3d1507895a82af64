using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Answers the client's BNLS requests here, from the game files in Hashes\&lt;product&gt;\ and
    /// the MBNCSUtil hashing, for the connection types that hash locally. Each answer has the BNLS
    /// server's layout, so the logon reads it as it reads the server's.
    /// </summary>
    internal static class LocalHashes
    {
        /// <summary>
        /// The NLS session of each client, from its logon challenge to its proof.
        /// </summary>
        static readonly ConditionalWeakTable<BattleNetClient, NLS> Sessions = new ConditionalWeakTable<BattleNetClient, NLS>();

        /// <summary>
        /// The new password's NLS of each client changing its password, from the change challenge
        /// to its proof.
        /// </summary>
        static readonly ConditionalWeakTable<BattleNetClient, NLS> NewPasswords = new ConditionalWeakTable<BattleNetClient, NLS>();

        public static DataReader Answer(BattleNetClient client, BnlsPacketID id, DataBuffer data)
        {
            var request = new DataReader(data.GetData());
            var answer = new DataBuffer();
            NLS nls;
            switch (id)
            {
                case BnlsPacketID.BNLS_REQUESTVERSIONBYTE:
                    // Only a BNLS server knows the current version bytes; with local hashes the
                    // profile carries it (the profile manager fills it in from versionbytes.xml).
                    client.PassLogonEvent(BattleNetLoginEventID.VersionCheckFailed, "The profile has no version byte, which local hashing needs.");
                    throw new InvalidOperationException("The profile has no version byte.");
                case BnlsPacketID.BNLS_VERSIONCHECKEX2:
                    VersionCheck(client, request, answer);
                    break;
                case BnlsPacketID.BNLS_CDKEY_EX:
                    HashCdKeys(client, request, answer);
                    break;
                case BnlsPacketID.BNLS_HASHDATA:
                    int size = request.ReadInt32();
                    bool twice = (request.ReadInt32() & 2) != 0;
                    byte[] password = request.ReadByteArray(size);
                    answer.InsertByteArray(twice ? OldAuth.DoubleHashPassword(password, request.ReadInt32(), request.ReadInt32()) : XSha1.CalculateHash(password));
                    break;
                case BnlsPacketID.BNLS_LOGONCHALLENGE:
                    nls = new NLS(request.ReadCString(), request.ReadCString());
                    Sessions.Remove(client);
                    Sessions.Add(client, nls);
                    answer.InsertByteArray(nls.LoginChallenge());
                    break;
                case BnlsPacketID.BNLS_LOGONPROOF:
                    if (!Sessions.TryGetValue(client, out nls))
                        throw new InvalidOperationException("A logon proof was asked before the logon challenge.");
                    answer.InsertByteArray(nls.LoginProof(request.ReadByteArray(32), request.ReadByteArray(32)));
                    break;
                case BnlsPacketID.BNLS_CHANGECHALLENGE:
                    // The old password logs on; the new one gets its own salt and verifier.
                    string userName = request.ReadCString();
                    nls = new NLS(userName, request.ReadCString());
                    Sessions.Remove(client);
                    Sessions.Add(client, nls);
                    NewPasswords.Remove(client);
                    NewPasswords.Add(client, new NLS(userName, request.ReadCString()));
                    answer.InsertByteArray(nls.LoginChallenge());
                    break;
                case BnlsPacketID.BNLS_CHANGEPROOF:
                    NLS changed;
                    if (!Sessions.TryGetValue(client, out nls) || !NewPasswords.TryGetValue(client, out changed))
                        throw new InvalidOperationException("A change proof was asked before the change challenge.");
                    answer.InsertByteArray(nls.LoginProof(request.ReadByteArray(32), request.ReadByteArray(32)));
                    answer.InsertByteArray(changed.CreateAccount());
                    break;
                case BnlsPacketID.BNLS_CREATEACCOUNT:
                    answer.InsertByteArray(new NLS(request.ReadCString(), request.ReadCString()).CreateAccount());
                    break;
                default:
                    throw new NotSupportedException("Local hashing does not answer " + id + ".");
            }
            return new DataReader(answer.GetData());
        }

        /// <summary>
        /// The game files the version check reads, the executable first.
        /// </summary>
        static string[] GameFiles(string code)
        {
            switch (code)
            {
                case "W2BN": return new[] { "Warcraft II BNE.exe", "Storm.dll", "Battle.snp" };
                case "D2DV":
                case "D2XP": return new[] { "Game.exe", "Bnclient.dll", "D2Client.dll" };
                case "WAR3": return new[] { "war3.exe", "Storm.dll", "game.dll" };
                default: return new[] { "StarCraft.exe", "Storm.dll", "Battle.snp" };
            }
        }

        /// <summary>
        /// Runs the server's formula over Hashes\&lt;product&gt;\ (Brood War shares StarCraft's folder,
        /// The Frozen Throne Warcraft III's). The version comes from the executable's version
        /// information (0 when it has none), the exe info is "name date time size" of its file.
        /// A missing file is reported and answered as a failed check.
        /// </summary>
        static void VersionCheck(BattleNetClient client, DataReader request, DataBuffer answer)
        {
            request.ReadInt32();                // product
            request.ReadInt32();                // flags
            int cookie = request.ReadInt32();
            request.ReadInt64();                // mpq file time
            string mpq = request.ReadCString();
            string formula = request.ReadCString();

            string code = client.Settings.client == BattleNetGame.SEXP ? "STAR" : client.Settings.client == BattleNetGame.W3XP ? "WAR3" : client.Settings.client.ToString();
            string folder = ("Hashes\\" + code).FormatDirectory();
            string[] names = GameFiles(code);
            string[] files = names.Select(name => Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)) : null).ToArray();
            int missing = Array.IndexOf(files, null);
            if (missing >= 0)
            {
                client.PassLogonEvent(BattleNetLoginEventID.VersionCheckFailed, Path.Combine(folder, names[missing]) + " is missing.");
                answer.InsertInt32(0);
                return;
            }
            int checksum = CheckRevision.DoCheckRevision(formula, files, CheckRevision.ExtractMPQNumber(mpq));
            var exe = new FileInfo(files[0]);
            var version = FileVersionInfo.GetVersionInfo(files[0]);
            answer.InsertInt32(1);
            answer.InsertInt32(version.FileMajorPart << 24 | version.FileMinorPart << 16 | version.FileBuildPart << 8 | version.FilePrivatePart);
            answer.InsertInt32(checksum);
            answer.InsertCString(string.Format(CultureInfo.InvariantCulture, "{0} {1:MM/dd/yy HH:mm:ss} {2}", exe.Name, exe.LastWriteTimeUtc, exe.Length));
            answer.InsertInt32(cookie);
            answer.InsertInt32(client.Settings.verbyte);
        }

        /// <summary>
        /// Decodes and hashes each key with one client token; a key that does not decode is
        /// reported and left out, and the answer counts only the keys hashed.
        /// </summary>
        static void HashCdKeys(BattleNetClient client, DataReader request, DataBuffer answer)
        {
            int cookie = request.ReadInt32();
            int count = request.ReadByte();
            request.ReadInt32();                // flags
            int serverToken = request.ReadInt32();
            int clientToken = new Random().Next();
            var entries = new DataBuffer();
            int good = 0, mask = 0;
            for (int i = 0; i < count; i++)
            {
                string key, error;
                int length;
                if (ConnectionFunctions.TryValidateCDKey(request.ReadCString(), client.Settings.client, client.Settings.connectiontype, out key, out length, out error))
                {
                    client.PassLogonEvent(BattleNetLoginEventID.CDKeyInvalid, error);
                    continue;
                }
                var cdkey = new CdKey(key);
                entries.InsertInt32(clientToken);
                entries.InsertInt32(length);
                entries.InsertInt32(cdkey.Product);
                entries.InsertInt32(cdkey.Value1);
                entries.InsertInt32(0);
                entries.InsertByteArray(cdkey.GetHash(clientToken, serverToken));
                good++;
                mask |= 1 << i;
            }
            answer.InsertInt32(cookie);
            answer.InsertByte((byte)count);
            answer.InsertByte((byte)good);
            answer.InsertInt32(mask);
            answer.InsertByteArray(entries.GetData());
        }
    }
}
