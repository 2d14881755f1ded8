// Stand-in for Android.Views.MotionEvent and MotionEventActions: a touch at a point.
using System;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        PointerDown = 5,
        PointerUp = 6
    }

    public sealed class MotionEvent : IDisposable
    {
        private float iX;
        private float iY;

        public MotionEventActions Action { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // downTime, eventTime and metaState are dropped; Android's event keeps them.
            return new MotionEvent { Action = action, iX = x, iY = y };
        }

        public float GetX()
        {
            return iX;
        }

        public float GetY()
        {
            return iY;
        }

        public void Dispose()
        {
        }
    }
}
