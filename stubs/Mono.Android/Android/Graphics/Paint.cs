// Stand-in for Android.Graphics.Paint: colour, stroke, transfer mode, shader and simple proportional text sizes.
using System;

namespace Android.Graphics
{
    public class Paint : IDisposable
    {
        public enum Style
        {
            Fill,
            Stroke
        }

        // A character is half as wide as the text size is high; a line is the text size high.
        private const float CharacterWidth = 0.5f;
        private const float AscentPart = 0.8f;

        internal Style PaintStyle = Style.Fill;
        internal Xfermode Mode;
        internal Shader PaintShader;

        public Color Color { get; set; } = new Color(unchecked((int)0xFF000000));
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public Xfermode SetXfermode(Xfermode xfermode)
        {
            Mode = xfermode;
            return xfermode;
        }

        public Shader SetShader(Shader shader)
        {
            PaintShader = shader;
            return shader;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            return typeface;
        }

        public float MeasureText(string text)
        {
            return text.Length * TextSize * CharacterWidth;
        }

        /// <summary>Distance above the baseline (negative).</summary>
        public float Ascent()
        {
            return -TextSize * AscentPart;
        }

        public float Descent()
        {
            return TextSize * (1 - AscentPart);
        }

        public void Dispose()
        {
        }
    }
}
