/*
 * Captures a handwritten signature. Pointer input draws line segments into an off-screen bitmap
 * that OnPaint copies to the screen. Every point is also recorded as a vertex in a SignatureImage,
 * which GetData encodes to bytes. Clear creates the bitmap, graphics and image, so it has to run
 * once the control has its size, before input or painting.
 */
using System;
using System.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data.Fare;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.UI.Controls
{
    internal class SignatureCanvas : Zaltelio.UI.Controls.Panel
    {
        private Bitmap iBitmap;
        private Graphics iGraphics;
        private SignatureImage iImage;
        private int iX;
        private int iY;

        private bool iButtonDown;

        //---------------------------------------------------------------------
        public SignatureCanvas()
        {
            Theme = "Label";
        }
        //---------------------------------------------------------------------
        public void Clear()
        {
            // The old graphics and bitmap are disposed before being replaced. The new bitmap takes
            // the control's current size, so a later resize is not reflected until Clear runs
            // again.
            if(iGraphics != null)
                iGraphics.Dispose();

            if(iBitmap != null)
                iBitmap.Dispose();

            iBitmap = new Bitmap(Width, Height);
            iGraphics = Graphics.FromImage(iBitmap);
            iImage = new SignatureImage();
            iButtonDown = false;

            Rectangle rect = new Rectangle(0, 0, Width, Height);
            Painting.GradientFill(iGraphics, rect, BackgroundColours, BackgroundFillDirection);

            this.Invalidate();
        }
        //---------------------------------------------------------------------
        public byte[] GetData()
        {
            return iImage.ToBinary();
        }

        //---------------------------------------------------------------------
        // ON CONTROL EVENTS
        //---------------------------------------------------------------------
        protected override void OnLeftMouseDown(int x, int y)
        {
            // DrawTo runs before the flag is set, so the press point draws nothing and only
            // becomes the start of the next segment. On release, the final segment is drawn before
            // the pen is lifted.
            DrawTo(x, y);
            iButtonDown = true;
        }
        //---------------------------------------------------------------------
        protected override void OnLeftMouseUp(int x, int y)
        {
            DrawTo(x, y);
            iButtonDown = false;
        }
        //---------------------------------------------------------------------
        protected override void OnMouseMove(int x, int y)
        {
            DrawTo(x, y);
        }
        //---------------------------------------------------------------------
        protected override void OnPaint(Graphics aGraphics, int aX, int aY)
        {
            if (iBitmap != null)
            {
                Rectangle rect = new Rectangle(aX, aY, Width, Height);
                Painting.CopyIntoRoundedRectangle(aGraphics, rect, iBitmap, iGraphics, CornerArcSize, FrameThickness, BorderColour);
            }
        }

        //---------------------------------------------------------------------
        // HELPER FUNCTIONS
        //---------------------------------------------------------------------
        private void DrawTo(int aX, int aY)
        {
            // Lines are drawn only while the button is down, from the previous point to this one,
            // with a pen created and disposed for each segment.
            if (iButtonDown && iGraphics != null)
            {
                using (Pen pen = new Pen(GetThemeColour("Text")))
                {
                    iGraphics.DrawLine(pen, iX, iY, aX, aY);
                }
                // Invalidates just the segment's bounding box, one pixel larger each way; from
                // (10,20) to (4,25) this gives x 4, y 20, width 7 and height 6.
                Rectangle rectInvalidate = new Rectangle(Math.Min(iX, aX), Math.Min(iY, aY), (Math.Abs(iX - aX) + 1), (Math.Abs(iY - aY) + 1));
                InvalidateRect(rectInvalidate);
            }

            // Every point is recorded with the current pen state, including moves with the button
            // up.
            iImage.AddVertex(iButtonDown, aX, aY);

            iX = aX;
            iY = aY;
        }
    }
}
