// Stand-in for Android.Graphics.Drawables.PaintDrawable: fills its bounds with its paint (a bitmap shader's bitmap is tiled from the bounds' corner).
namespace Android.Graphics.Drawables
{
    public class PaintDrawable : Drawable
    {
        public Paint Paint { get; } = new Paint();

        public void SetCornerRadius(float radius)
        {
        }

        public override void Draw(Canvas canvas)
        {
            if (Paint.PaintShader is BitmapShader shader)
            {
                Bitmap bitmap = shader.Bitmap;
                canvas.Save();
                canvas.ClipRect(Bounds);
                for (int y = Bounds.Top; y < Bounds.Bottom; y += bitmap.Height)
                {
                    for (int x = Bounds.Left; x < Bounds.Right; x += bitmap.Width)
                    {
                        using (Rect dst = new Rect(x, y, x + bitmap.Width, y + bitmap.Height))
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
    }
}
