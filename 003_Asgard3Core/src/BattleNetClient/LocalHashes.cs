using MBNCSUtil;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Answers the client's BNLS requests here, from the game files in Hashes\&lt;product&gt;\ and
    /// the MBNCSUtil hashing, for the connection types that hash locally.
    /// </summary>
    internal static class LocalHashes
    {
        public static DataReader Answer(BattleNetClient client, BnlsPacketID id, DataBuffer data)
        {
            throw new System.NotSupportedException("Local hashing is not written yet.");
        }
    }
}
