/*
 * Enumerates each card kind as a block of five distances, then blocks of five, five and four other
 * kinds, ending with a separate None member.
 */
namespace NMille
{
    /// <summary>
    /// card type enumeration
    /// </summary>
    internal enum CardType
    {
        Distance25,
        Distance50,
        Distance75,
        Distance100,
        Distance200,

        Accident,
        OutOfGas,
        FlatTire,
        SpeedLimit,
        Stop,

        Repairs,
        Gasoline,
        SpareTire,
        EndOfLimit,
        Roll,

        DrivingAce,
        ExtraTank,
        PunctureProof,
        RightOfWay,

        None,
    }
}
