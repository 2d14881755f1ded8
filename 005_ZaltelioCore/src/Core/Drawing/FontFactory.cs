/*
 * Creates fonts at sizes multiplied by a scale that SetScale sets once, and holds a default font
 * made at size 12.
 */
using System.Drawing;

namespace Zaltelio.UI.Drawing
{
    public class FontFactory
    {
        private static float iScale;
        private static Font iDefaultFont;

        public static Font DefaultFont
        {
            get { return iDefaultFont; }
        }

        public static Font CreateFont(float aSize)
        {
            return CreateFont(aSize, FontStyle.Regular);
        }

        public static Font CreateFont(float aSize, FontStyle aStyle)
        {
            // Before SetScale, iScale is 0, so every size clamps to 1; afterwards a size of 12
            // becomes about 16.68.
            float size = aSize * iScale;

            if (size < 1)
            {
                size = 1;
            }

            // The Font class shown builds its typeface from "Droid" whatever name is passed here.
            return new Font("Tahoma", size, aStyle);
        }

        public static void SetScale(Graphics aGraphics)
        {
            // Only the first call sets the scale and the default font; later calls change nothing.
            if (iDefaultFont == null)
            {
                iScale = 1.3896104f;
                iDefaultFont = CreateFont(12, FontStyle.Regular);
            }
        }
    }
}
