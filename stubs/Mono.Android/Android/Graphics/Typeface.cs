// Stand-in for Android.Graphics.Typeface and TypefaceStyle: a font handle (no glyphs are drawn).
using System;

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class Typeface : IDisposable
    {
        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface();
        }

        public void Dispose()
        {
        }
    }
}
