/*
 * Wraps an Android Paint set to stroke style, taking its colour from the ARGB value and its width
 * defaulting to 1.
 */
using System;
using Android.Graphics;

namespace System.Drawing
{
  public sealed class Pen : IDisposable 
  {
      private Android.Graphics.Paint imPaint;
      public Pen(Color aColour)
        : this(aColour, 1)
    {
    }

    public Pen(Color aColour, float aWidth)
    {
        imPaint = new Android.Graphics.Paint();
        imPaint.Color = new Android.Graphics.Color(aColour.ToArgb());
        imPaint.StrokeWidth = aWidth;
        imPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
    }
    
    public Android.Graphics.Paint Paint
    {
        get
        {
            return imPaint;
        }
    }
    
    public void Dispose()
    {
        // Paint returns this same instance, so it must not be used after disposal.
        imPaint.Dispose();
    }
  }
}
