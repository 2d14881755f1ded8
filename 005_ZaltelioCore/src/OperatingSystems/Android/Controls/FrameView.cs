using System;
using System.Collections.Generic;
using Android.Graphics;
using System.Drawing;
using Android.Util;
using Android.Content;
using Zaltelio.OperatingSystems;
using Android.Graphics.Drawables;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Android.Views;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Events;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Derived by Window to implement the ability to display a window on an Android device.
    /// </summary>
    public class FrameView : View
    {
        #region Public Member Variables

        /// <summary>
        /// Sizes the master panel to the full screen up front. OnSizeChanged later resizes it to
        /// the view's real size.
        /// </summary>
        public FrameView(Window aWindow, Context aContext) : base(aContext)
        {
            ScreenLogistics  iScreen       = Device.Current.ScreenLogistics;
            
            iUpdateRects = new List<Rectangle>();

            // The master panel is the root of this window's control tree. It has no parent, and it
            // paints at the view's origin.
            iMasterPanel = new Panel();
            iMasterPanel.OwnerWindow = aWindow;
            iMasterPanel.Parent = null;
            iMasterPanel.Location = new System.Drawing.Point(0, 0);
            iMasterPanel.Size = new Size(iScreen.Width, iScreen.Height);
        }
        
        public Panel MasterPanel
        {
            get { return iMasterPanel; }
        }
        
        public ControlList Controls
        {
            get { return iMasterPanel.Controls; }
        }

        public System.Drawing.Point PaintOrigin
        {
            get { return iPaintOrigin; }
            set { iPaintOrigin = value; }
        }

        public List<Rectangle> UpdateRects
        {
            get { return iUpdateRects; }
        }

        /// <summary>
        /// Tests if a rectangle is currently in the update area.
        /// </summary>
        /// <param name="aX">The x-co-ordinate of the upper left-hand corner of the test rectangle.</param>
        /// <param name="aY">The y-co-ordinate of the upper left-hand corner of the test rectangle.</param>
        /// <param name="aWidth">The width of the test rectangle.</param>
        /// <param name="aHeight">The height of the test rectangle.</param>
        /// <returns>True if the rectangle is in the update region, false otherwise.</returns>
        public bool IsInUpdateArea(int aX, int aY, int aWidth, int aHeight)
        {
            // Control-relative coordinates are shifted by PaintOrigin into the same space as the
            // update rectangles. For example, (5,5) with origin (100,40) tests against (105,45).
            Rectangle testRect              = new Rectangle(aX + iPaintOrigin.X, aY + iPaintOrigin.Y, aWidth, aHeight);
            // An empty test size, or an empty update list, counts as being in the update area.
            // Callers then paint rather than skip.
            if (!testRect.Size.IsEmpty)
            {
                if (iUpdateRects.Count > 0)
                {
                    foreach (Rectangle updateRect in iUpdateRects)
                    {
                        if (updateRect.IntersectsWith(testRect))
                        {
                            return true;
                        }
                    }
                    ///  Not in the update area
                    return false;
                }
            }
            ///  No test rectangle given, just return true.
            return true;
        }
        #endregion

        #region Protected Member Functions

        /// <summary>
        /// Determine the height and width of the view.
        /// </summary>
        /// <param name="widthMeasureSpec"></param>
        /// <param name="heightMeasureSpec"></param>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Reports the master panel's size and ignores the measure specs. The panel size
            // therefore decides this view's layout size.
            SetMeasuredDimension((int)MasterPanel.Width, (int)MasterPanel.Height); 
        }

        /// <summary>
        /// Create a double buffer when the size changes.
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="oldw"></param>
        /// <param name="oldh"></param>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            System.Drawing.Size Size= new System.Drawing.Size(w, h);
            // A zero-sized view keeps any existing buffer. The panel still takes the new size
            // below.
            if ((Size.Width > 0) && (Size.Height > 0))
            {
                // The buffer is only rebuilt when the size actually changes. Repeated size
                // callbacks at the same size reuse it.
                if ((iDoubleBufferBitmap == null) || (!iDoubleBufferBitmap.Size.Equals(Size)))
                {
                    if (iDoubleBufferBitmap != null)
                    {
                        iDoubleBufferBitmap.Dispose();
                    }
                    if (iDoubleBufferGraphics != null)
                    {
                        iDoubleBufferGraphics.Dispose();
                    }
                    iDoubleBufferBitmap = new System.Drawing.Bitmap(Size.Width, Size.Height);
                    // The Graphics wraps the new bitmap, so it must be created after the bitmap
                    // and replaced whenever the bitmap is.
                    iDoubleBufferGraphics = System.Drawing.Graphics.FromImage(iDoubleBufferBitmap);
                }
            }
            iMasterPanel.Size = Size;
        }

        /// <summary>
        /// Draws the View with applied layout settings.
        /// </summary>
        /// <param name="canvas"></param>
        protected override void OnDraw(Canvas canvas)
        {
            try
            {

                using (Rect canvasClipRect = new Rect())
                {
                    // Nothing can be drawn until OnSizeChanged has created the buffer.
                    if (canvas.GetClipBounds(canvasClipRect) && (iDoubleBufferGraphics != null))
                    {
                        if (iUpdateRects.Count > 0)
                        {
                            // The first rectangle replaces whatever clip the buffer graphics had
                            // from the last draw. The rest are unioned in, so only the dirty areas
                            // get repainted.
                            Android.Graphics.Region.Op regionOperation = Android.Graphics.Region.Op.Replace;
                            foreach (System.Drawing.Rectangle clipRect in iUpdateRects)
                            {
                                iDoubleBufferGraphics.Canvas.ClipRect((float)clipRect.Left, (float)clipRect.Top,
                                    (float)clipRect.Right, (float)clipRect.Bottom, regionOperation);
                                regionOperation = Android.Graphics.Region.Op.Union;
                            }

                            iMasterPanel.Paint(iDoubleBufferGraphics, 0, 0);
                            // Cleared after painting. A later draw with no new update rectangles
                            // just re-copies the existing buffer to the screen.
                            iUpdateRects.Clear();
                        }
                        using (Android.Graphics.Paint paint = new Android.Graphics.Paint())
                        {
                            // Source and destination are the same rectangle because the buffer has
                            // the view's size. Only the part Android asks to redraw is copied.
                            canvas.DrawBitmap(iDoubleBufferBitmap.Image, canvasClipRect, canvasClipRect, paint);
                        }
                    }

                }
            }

            catch(Exception ex)
            {
                Android.Util.Log.Info("Window", "Window OnDraw Exception: " + ex.Message);
                DisposeUtils.DisposeIfNeeded(ex);
            }
        }

        /// <summary>
        /// Signals the MasterPanel of a MouseEvent.
        /// </summary>
        /// <param name="e">MotionEvent data</param>
        /// <returns>true</returns>
        public override bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            MouseEventArguments mouseEvent  = new MouseEventArguments();
            mouseEvent.X                    = (int)e.GetX();
            mouseEvent.Y                    = (int)e.GetY();
            switch (e.Action)
            {
                case MotionEventActions.Down:
                // Extra pointers going down or up are reported as the same mouse down/up. X and Y
                // still come from GetX/GetY.
                case MotionEventActions.PointerDown:
                {
                    mouseEvent.Action       = MouseEventArguments.MouseAction.Down;
                    break;
                }

                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                {
                    mouseEvent.Action       = MouseEventArguments.MouseAction.Up;
                    break;
                }

                case MotionEventActions.Move:
                {
                    mouseEvent.Action       = MouseEventArguments.MouseAction.Move;
                    break;
                }
            }
            // Actions other than those above are forwarded with whatever Action the new
            // MouseEventArguments starts with.
            MasterPanel.MouseEvent(mouseEvent);
            // Returning true consumes the gesture, so Android keeps delivering the following Move
            // and Up events to this view.
            return true;
        }

        /// <summary>
        /// Handle trackball events.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnTrackballEvent(Android.Views.MotionEvent e)
        {
            return OnTouchEvent(e);
        }
        #endregion

        /// <summary>
        /// Get the back colour.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            // Looked up in the current theme on every read, so a theme switch is picked up without
            // caching.
            get { return UI.Theming.Theme.Current.GetColour("Window.Background"); }
        }


        #region Private Variables

        private Panel iMasterPanel;
        private System.Drawing.Point iPaintOrigin = new System.Drawing.Point(0,0);
        private List<Rectangle> iUpdateRects;

        private System.Drawing.Graphics iDoubleBufferGraphics;
        private System.Drawing.Bitmap iDoubleBufferBitmap;
        #endregion
    }
}
