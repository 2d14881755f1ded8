// Stand-in for Android.Graphics.Drawables.PaintDrawable: fills its bounds with its paint (a bitmap shader's bitmap is tiled as its local matrix places it, from the canvas origin).
using System;

namespace Android.Graphics.Drawables
{
    public class PaintDrawable : Drawable
    {
        public Paint Paint { get; } = new Paint();

        /// <summary>
        /// The radius is ignored and corners stay square; Android rounds them.
        /// </summary>
        public void SetCornerRadius(float radius)
        {
        }

        public override void Draw(Canvas canvas)
        {
            if (Paint.PaintShader is BitmapShader shader)
            {
                Bitmap bitmap = shader.Bitmap;
                Matrix matrix = shader.LocalMatrix;
                // Only the matrix's scale and translation are used; any rotation or skew in it is
                // ignored.
                int width = Math.Max(1, (int)Math.Round(bitmap.Width * matrix.ScaleX));
                int height = Math.Max(1, (int)Math.Round(bitmap.Height * matrix.ScaleY));
                int left = Bounds.Left - Mod(Bounds.Left - (int)matrix.TranslateX, width);
                int top = Bounds.Top - Mod(Bounds.Top - (int)matrix.TranslateY, height);
                canvas.Save();
                canvas.ClipRect(Bounds);
                for (int y = top; y < Bounds.Bottom; y += height)
                {
                    for (int x = left; x < Bounds.Right; x += width)
                    {
                        using (Rect dst = new Rect(x, y, x + width, y + height))
                        {
                            canvas.DrawBitmap(bitmap, null, dst, null);
                        }
                    }
                }
                canvas.Restore();
            }
            else
            {
                canvas.DrawRect(Bounds, Paint);
            }
        }

        // The remainder of a division, never negative.
        private static int Mod(int value, int divisor)
        {
            return ((value % divisor) + divisor) % divisor;
        }
    }
}
