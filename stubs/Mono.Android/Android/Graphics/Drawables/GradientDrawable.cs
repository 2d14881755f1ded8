// Stand-in for Android.Graphics.Drawables.GradientDrawable and ShapeType: fills its bounds with its first colour, then its stroke.
namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation
        {
            TopBottom,
            LeftRight
        }

        private readonly int[] iColours;
        private int iStrokeWidth;
        private Color iStrokeColour;

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            // The orientation is ignored, so no gradient is drawn.
            iColours = colors;
        }

        public void SetShape(ShapeType shape)
        {
        }

        /// <summary>
        /// The radius is ignored and corners stay square; Android rounds them.
        /// </summary>
        public void SetCornerRadius(float radius)
        {
        }

        public void SetStroke(int width, Color color)
        {
            iStrokeWidth = width;
            iStrokeColour = color;
        }

        public override void Draw(Canvas canvas)
        {
            using (Paint paint = new Paint())
            {
                paint.Color = new Color(iColours[0]);
                canvas.DrawRect(Bounds, paint);
                if (iStrokeWidth > 0)
                {
                    paint.Color = iStrokeColour;
                    paint.StrokeWidth = iStrokeWidth;
                    paint.SetStyle(Paint.Style.Stroke);
                    canvas.DrawRect(Bounds, paint);
                }
            }
        }
    }
}
