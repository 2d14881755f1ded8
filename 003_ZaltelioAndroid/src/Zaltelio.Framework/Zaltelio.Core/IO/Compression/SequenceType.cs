namespace Zaltelio.Core.IO.Compression
{
    /// <summary>
    /// The shape of a compressed number sequence (stored in a nibble).
    /// </summary>
    public enum SequenceType : byte
    {
        Empty = 0,
        Constant,
        AscendingBy1,
        DescendingBy1,
        AscendingBy2,
        DescendingBy2,
        AscendingByConstantValue,
        DescendingByConstantValue,
        Ascending,
        Descending,
        Fluctuating
    }

    /// <summary>
    /// How a point sequence is stored (in two bits). For the combined types the value is
    /// the number of bytes of each coordinate of the first point.
    /// </summary>
    public enum PointSequenceType : byte
    {
        Seperate_ForceNumbersTo3Bytes = 0,
        CombinedXY_FirstNumber1Byte = 1,
        CombinedXY_FirstNumber2Bytes = 2,
        CombinedXY_FirstNumber3Bytes = 3
    }
}
