using System.Drawing;
using Zaltelio.UI.Drawing;
using Xunit;

namespace Zaltelio.Tests
{
    public class UiTests
    {
        public UiTests()
        {
            TestAndroid.Start();
        }

        // The stand-in's text sizes: a character is half the font size wide, a line is the font size high.
        [Theory]
        [InlineData(Painting.Wrapping.WordWrap, true, new[] { "the quick", "brown fox" })]
        [InlineData(Painting.Wrapping.AutoEllipsis, false, new[] { "the quick", "brown fox…" })]
        [InlineData(Painting.Wrapping.AutoEllipsis, true, new[] { "the quick b…" })]
        [InlineData(Painting.Wrapping.Shrink, true, new[] { "the quick brown fox jumps" })]
        public void DrawTextFitsTextIntoANarrowRectangle(Painting.Wrapping aWrapping, bool aSingleLine, string[] aExpected)
        {
            using (Bitmap lBitmap = new Bitmap(200, 100))
            using (Graphics lGraphics = Graphics.FromImage(lBitmap))
            using (Font lFont = new Font("Tahoma", 10, FontStyle.Regular))
            {
                RectangleF lRect = new RectangleF(10, 10, 60, 25);
                Painting.DrawText(lGraphics, "the quick brown fox jumps", ref lRect, lFont, Color.Black, Painting.Alignment.TopLeft, aSingleLine, aWrapping);

                Assert.Equal(aExpected, lBitmap.Image.Texts.Select(t => t.Text));
                Assert.All(lBitmap.Image.Texts, t => Assert.True(t.X >= 10 && t.Y > 10 && t.Y < 35));
            }
        }
    }
}
