// Stand-in for Android.Text.TextPaint: a Paint for text.
namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}
