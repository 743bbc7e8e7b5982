namespace NMille
{
    /// <summary>
    /// move mode enumeration
    /// </summary>
    internal enum GoStatusType
    {
        /// <summary>
        /// Movement states of a player.
        /// </summary>
        Stop,
        GoWithSpeedLimit,
        GoWithoutSpeedLimit,
    }
}
