namespace Zaltelio.UI.Settings;

/// <summary>
/// Different theme for the MainActivity user interface
/// </summary>
public enum HomeScreenTheme { MenuOnly, MenuAndStatus }
