namespace AsgardQueueSharingSystem
{
    /// <summary>
    /// Message kinds exchanged with the queue service; the numeric values are on the wire and must
    /// not change.
    /// </summary>
    public enum AsgardPacketId
    {
        KeepAlive = 0,
        Login = 1,
        Message = 2,
        Master = 3,
        ClearQueue = 4,
        MaxConnectionsReached = 5
    }
}
