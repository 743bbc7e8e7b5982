namespace NMille
{
    /// <summary>
    /// operation pad button type enumeration
    /// </summary>
    internal enum OperationPadButtonType
    {
        /// <summary>
        /// Buttons on the operation pad.
        /// </summary>
        Use,
        Discard,
        Cancel,
    }
}
