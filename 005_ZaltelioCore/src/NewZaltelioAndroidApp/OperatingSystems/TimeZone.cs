/*
 * Lists the time zones the app can name, grouped by region, each with a fixed explicit number.
 */
namespace Zaltelio.OperatingSystems;

public enum TimeZoneId
{
    Unknown = 0,
    /// <summary>
    /// None shares value 0 with Unknown, so the two compare equal and turning 0 into text gives
    /// only one of the names.
    /// </summary>
    None = Unknown,
    WesternEuropean = 1,
    CentralEuropean = 2,
    EasternEuropean = 3,

    /// <summary>
    /// Numbers jump between regional groups and leave gaps, so a new zone should take a free number
    /// in its group rather than shift existing values.
    /// </summary>
    MiddleEast = 10,
    Dubai = 11,
    Arabia = 12,

    Kaliningrad = 19,
    Moscow = 20,
    Samara = 21,
    Yekaterinburg = 22,
    Omsk = 23,
    Krasnoyarsk = 24,
    Irkutsk = 25,
    Yakutsk = 26,
    Vladivostok = 27,
    Srednekolymsk = 28,
    Kamchatka = 29,

    Perth = 30,
    Adelaide = 31,
    Darwin = 32,
    Sydney = 33,
    Brisbane = 34,

    PacificNA = 40,
    MountainNA = 41,
    CentralNA = 42,
    EasternNA = 43,
    Atlantic = 44,

    PacificMexico = 50,
    MountainMexico = 51,
    CentralMexico = 52,

    PacificSA = 53,
    Cuiaba = 54,
    Brasilia = 55,
    Argentina = 56,
    Venezuela = 57,
    WesternSA = 58,
    Chile = 59,
    Uruguay = 60,
    CentralAmerica = 61,

    MalayPeninsula = 70,
    Pakistan = 71,
}
