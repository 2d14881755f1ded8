namespace Zaltelio.Geographic
{
    /// <summary>
    /// How an angle is written out (see <see cref="AngleSplitter"/>).
    /// </summary>
    public enum AngleFormat
    {
        Degrees,
        DegreeMinutes,
        DegreeMinutesSeconds
    }
}
