namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The result of checking the parameters' security data.
    /// </summary>
    public enum ConfigSecurityError
    {
        None = 0,
        SecurityOk = None,
        InvalidData,
        DeviceNotProgrammed,
        NotIntendedDevice,
        ProgramModified,
        UnexpectedException,
        ActivationError,
        DeviceNotActivated,
    }
}
