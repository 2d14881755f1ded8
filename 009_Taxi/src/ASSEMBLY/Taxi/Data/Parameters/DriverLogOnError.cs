/*
 * Log-on outcomes numbered by declaration order: Failed is 0, Success is 1, and so on.
 */
namespace Zaltelio.Taxi.Data.Parameters
{
    public enum DriverLogOnError
    {
        Failed,
        Success,
        InvalidCredentials,
        UnknownCustomer,
        Inactive,
        WrongTerminal,
        LimitReached,
        WrongCustomer,
        NoGroup,
        BadPassword,
        PasswordInUse,
        IosNotAllowed
    }
}
