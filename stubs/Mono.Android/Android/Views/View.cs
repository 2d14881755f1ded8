// Stand-in for Android.Views.View: measured, laid out and drawn by the host; Invalidate/PostInvalidate ask the host to draw it.
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        /// <summary>Raised by Invalidate and PostInvalidate (from any thread): the host draws the view on its UI thread.</summary>
        public static event Action<View> DrawRequested;

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public IViewParent Parent { get; internal set; }

        public View(Context context)
        {
            Context = context;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Measures 0 x 0, where Android's default measures to the spec and the suggested
            // minimum size.
            SetMeasuredDimension(0, 0);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width;
            int oldHeight = Height;
            Width = r - l;
            Height = b - t;
            if (Width != oldWidth || Height != oldHeight)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public void Draw(Canvas canvas)
        {
            // Only OnDraw runs; Android's Draw also draws the background and any children.
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public virtual bool OnTrackballEvent(MotionEvent e)
        {
            return false;
        }

        public void Invalidate()
        {
            DrawRequested?.Invoke(this);
        }

        public void PostInvalidate()
        {
            DrawRequested?.Invoke(this);
        }
    }
}
