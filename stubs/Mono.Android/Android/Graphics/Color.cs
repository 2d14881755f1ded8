// Stand-in for Android.Graphics.Color: a 32-bit ARGB colour.
namespace Android.Graphics
{
    public struct Color
    {
        private readonly int iArgb;

        public Color(int argb)
        {
            iArgb = argb;
        }

        public int ToArgb()
        {
            return iArgb;
        }
    }
}
