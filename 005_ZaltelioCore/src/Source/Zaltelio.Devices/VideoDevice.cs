namespace Zaltelio.Devices
{
    /// <summary>
    /// Image resolution used for ad slots.
    /// </summary>
    public enum ScreenSize
    {                        
        Size_240x320,
        Size_480x272,
        Size_480x640,
        Size_600x480,
        Size_800x480,
        Size_1024x600,
        Size_Android,
        /// <summary>
        /// Aliases share their target's value, so each resolves to an existing size rather than a
        /// new one.
        /// </summary>
        Size640x480 = Size_600x480,
        SVGA = Size_800x480,
        XGA = Size_1024x600,
    }

    /// <summary>
    /// Image size flag.
    /// </summary>
    public enum ImageSize
    {                        
        None,
        Small,
        Medium,
        Large,
    }
}
