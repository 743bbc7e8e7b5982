namespace NMille
{
    /// <summary>
    /// mode type enumeration
    /// </summary>
    internal enum ComPlayerProcessType
    {
        /// <summary>
        /// Steps a computer player's turn can take.
        /// </summary>
        DrawCard,
        UseCard,
        DiscardCard,
        NOP,
    }
}
