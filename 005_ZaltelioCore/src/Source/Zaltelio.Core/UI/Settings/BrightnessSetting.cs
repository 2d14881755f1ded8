/*
 * Two brightness targets: Backlight has the value 0 and Led has 1.
 */
namespace Zaltelio.Core.UI.Settings
{
    public enum BrightnessSetting
    {
        Backlight,
        Led
    }
}
