using System;

namespace Zaltelio.UI.Settings;

/// <summary>
/// Forces the orientation of the screen. When not set there is no effect; the orientation will be controlled by the device.
/// </summary>
[Flags]
public enum ScreenOrientationMode : byte { Default = 0, Landscape = 1 }
