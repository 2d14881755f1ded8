// Stand-in for Android.Graphics Xfermode, PorterDuffXfermode, PorterDuff, Matrix, Shader and BitmapShader.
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

    // A scale followed by a translation.
    public class Matrix : IDisposable
    {
        public float ScaleX { get; private set; } = 1;
        public float ScaleY { get; private set; } = 1;
        public float TranslateX { get; private set; }
        public float TranslateY { get; private set; }

        public void SetScale(float sx, float sy)
        {
            ScaleX = sx;
            ScaleY = sy;
            TranslateX = 0;
            TranslateY = 0;
        }

        public bool PostTranslate(float dx, float dy)
        {
            TranslateX += dx;
            TranslateY += dy;
            return true;
        }

        public void Dispose()
        {
        }
    }

    // Draws from the canvas origin, moved and scaled by its local matrix.
    public class Shader : IDisposable
    {
        public enum TileMode
        {
            Repeat
        }

        public Matrix LocalMatrix { get; } = new Matrix();

        public void SetLocalMatrix(Matrix localM)
        {
            LocalMatrix.SetScale(localM.ScaleX, localM.ScaleY);
            LocalMatrix.PostTranslate(localM.TranslateX, localM.TranslateY);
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
