namespace NMille
{
    /// <summary>
    /// safety card status enumeration
    /// </summary>
    internal enum SafetyCardStatusType
    {
        /// <summary>
        /// How a safety card has been played, if it has been played at all.
        /// </summary>
        NotUsed,
        NomalUsed,
        CounterUsed,
    }
}
