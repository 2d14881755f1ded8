using System.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.UI.Controls
{
  /// <summary>
  /// Shows the battery's charge as an upright battery filled from the bottom.
  /// </summary>
  public class BatteryIndicator : Control
  {
    /// <summary>Charge in percent (0 to 100).</summary>
    private int iPercentage;

    /// <summary>
    /// Charge in percent; the indicator is redrawn when it changes.
    /// </summary>
    public int Percentage
    {
      get { return iPercentage; }
      set
      {
        int lPercentage = System.Math.Max(0, System.Math.Min(100, value));
        if (lPercentage != iPercentage)
        {
          iPercentage = lPercentage;
          Invalidate();
        }
      }
    }

    public BatteryIndicator()
    {
      iTheme = "BatteryIndicator";
    }

    protected override void OnPaint(Graphics graphics, int x, int y)
    {
      // The terminal on top, a third of the width, then the body below it.
      int lTerminalHeight = Height / 10;
      Rectangle lBody = new Rectangle(x, y + lTerminalHeight, Width, Height - lTerminalHeight);
      Color lBorder = GetThemeColour("Border");

      Painting.SolidFill(graphics, new Rectangle(x + Width / 3, y, Width - 2 * (Width / 3), lTerminalHeight), lBorder);
      Painting.SolidFill(graphics, lBody, lBorder);

      Rectangle lInside = lBody;
      lInside.Inflate(-1, -1);
      Painting.SolidFill(graphics, lInside, GetThemeColour("Background"));

      int lChargeHeight = lInside.Height * iPercentage / 100;
      Painting.SolidFill(graphics, new Rectangle(lInside.X, lInside.Bottom - lChargeHeight, lInside.Width, lChargeHeight), GetThemeColour("Fill"));
    }
  }
}
