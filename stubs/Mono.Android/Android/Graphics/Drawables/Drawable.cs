// Stand-in for Android.Graphics.Drawables.Drawable: a shape drawn into its bounds.
using System;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : IDisposable
    {
        public Rect Bounds { get; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds.Left = left;
            Bounds.Top = top;
            Bounds.Right = right;
            Bounds.Bottom = bottom;
        }

        public abstract void Draw(Canvas canvas);

        public void Dispose()
        {
        }
    }
}
