namespace Zaltelio.UI.Settings;

/// <summary>
/// Default navigation software for routing.
/// </summary>
public enum NavSoftware : byte
{
    Zaltelio = 0,
    Tomtom = 1,
    RasterMap = 2,
    NDrive = 3,
    Navitel = 4,
    GoogleNavigation = 5,
    GoogleMaps = 6,
    Osmand = 7,
    /// <summary>
    /// Non-app choices sit apart at 99 and 100; the byte base caps any value at 255.
    /// </summary>
    UserSelected = 99,
    NoMap = 100,
}
