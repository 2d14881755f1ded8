// Stand-in for Android.Graphics Xfermode, PorterDuffXfermode, PorterDuff, Shader and BitmapShader.
using System;

namespace Android.Graphics
{
    public class Xfermode : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PorterDuff
    {
        public enum Mode
        {
            SrcAtop = 9
        }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuff.Mode Mode { get; }

        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
            Mode = mode;
        }
    }

    public class Shader : IDisposable
    {
        public enum TileMode
        {
            Repeat
        }

        public void Dispose()
        {
        }
    }

    public class BitmapShader : Shader
    {
        public Bitmap Bitmap { get; }

        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
            Bitmap = bitmap;
        }
    }
}
