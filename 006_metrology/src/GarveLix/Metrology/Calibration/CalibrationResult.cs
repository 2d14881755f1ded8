namespace Zaltelio.Metrology.Calibration
{
    /// <summary>
    /// Holds the possible results from saving or loading a calibration file.
    /// </summary>
    public enum CalibrationError
    {
        /// <summary>
        /// Only None means success; every other value is a failure.
        /// </summary>
        None = 0,
        NotInitialised = 1,
        CorruptData = 2,
        BadSignature = 3,
        FileError = 4,
        WriteFailed = 5,
    };
}
