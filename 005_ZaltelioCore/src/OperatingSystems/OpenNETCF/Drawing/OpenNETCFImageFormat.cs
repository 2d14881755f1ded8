/*
 * Image format type whose static fields are never assigned here, so each stays null.
 */
namespace System.Drawing.Imaging
{
    public sealed class ImageFormat
    {
        public static ImageFormat Bmp;
        public static ImageFormat Gif;
        public static ImageFormat Jpeg;
        public static ImageFormat Png;
    }
}
