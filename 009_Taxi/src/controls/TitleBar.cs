using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Theming;
using Zaltelio.Taxi.Data;
using Zaltelio.Core.Sound;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.UI.Controls
{
  /// <summary>
  /// Title bar with the G/S/A status letters and optional emergency frame on the left, the title in
  /// the middle, and the message indicator, status control and battery indicator on the right.
  /// </summary>
  public class TitleBar : Control
  {
    // 15% space reserved for displaying GPS/GPRS/Autoplot status.
    private const int GSAWidthPercentage = 15;

    private const int StatusControlWidthPercentage = 30;

    // 3 pixel border between GPS/GPRS rectangle and border of title bar.
    private const int GpsGprsStatusLeft = 3;

    // Padding on the top and bottom of the title itself, in pixels.
    private int iVerticalMargin;

    // Space inserted between GPS status area and title itself.
    private int iHorizontalMargin;

    // Space on left of title bar for displaying GPS/GPRS/Autoplot status.
    private int iGsaWidth;

    // Font used to draw title text.
    private System.Drawing.Font iFont;

    // Font used to draw status text.
    private System.Drawing.Font iStatusFont;

    // Should title be shown as localised text?
    private bool iTranslateTitle;

    // Text to show in title.
    private string iTitle;

    // Mode of text wrapping to be used when showing title..
    private Zaltelio.UI.Drawing.Painting.Wrapping iTitleWrappingMode;

    // Current emergency indicator state.
    private EmergencyIndicatorFlags iEmergencyFlags;

    // UI controls that make up title bar.
    private StatusControl iStatusControl;
    private ImageControl iMessageIndicator;
    private BatteryIndicator iBatteryIndicator;

    // Current GPRS/GPS/Autoplot indicator colours.
    System.Drawing.Color iGprsColour = System.Drawing.Color.Black;
    System.Drawing.Color iGpsColour = System.Drawing.Color.Black;
    System.Drawing.Color iAutoplotColour = System.Drawing.Color.Black;

    // Currently active warning flag.
    private UserWarning iCurrentWarnings;

    // Current warning that should be shown to the user.
    private UserWarning iDisplayWarning;

    // Time since last time display warning was changed.
    private int iWarningTicks;

    #region Properties
    /// <summary>
    /// Gets or sets whether the title is translated to localised text.
    /// </summary>
    public bool TranslateTitle
    {
      get { return iTranslateTitle; }
      set { iTranslateTitle = value; }
    }

    /// <summary>
    /// Gets or sets the text to show in the title bar.
    /// </summary>
    public string Title
    {
      get
      {
        // An active warning replaces the title and is always translated, whatever TranslateTitle
        // says.
        string messageKey = DisplayWarningMessage;

        if (messageKey != null)
        {
          return Zaltelio.Locales.Locale.Current.Translations[messageKey];
        }
        
        if (iTranslateTitle)
        {
          return Zaltelio.Locales.Locale.Current.Translations[iTitle];
        }

        return iTitle;
      }

      set { iTitle = value; }
    }

    /// <summary>
    /// Gets or sets whether messages message indicator is visible on title bar.
    /// </summary>
    public bool ShowMessageIndicator
    {
      set
      {
        iMessageIndicator.Visible = value;
        iMessageIndicator.Invalidate();
      }
    }

    private string DisplayWarningMessage
    {
      get
      {
        switch (iDisplayWarning)
        {
          case UserWarning.PowerDisconnected:
            return "TitleBar.PowerDisconnected";

          case UserWarning.NoRadioSignal:
            return "TitleBar.NoRadioSignal";

          case UserWarning.NoDataInAir:
            return "TitleBar.NoContactWithBase";

          case UserWarning.OfflineTransactions:
            return "TitleBar.OfflineTransactionsPending";

          case UserWarning.BtPiaNotConnected:
            return "TitleBar.BtPiaNotConnected";

          default:
            return null;
        }
      }
    }
    #endregion Properties

    public TitleBar()
    {
      iTheme = "TitleBar.Normal";
      iVerticalMargin = 0;
      iHorizontalMargin = 0;

      iTranslateTitle = true;
      iTitle = "";
      iTitleWrappingMode = Wrapping.EllipsisWord;

      // InitializeComponent creates both fonts and all three child controls before it assigns
      // Size, because OnResized reads iStatusFont and the children. Font sizes use integer
      // division before becoming float. A portrait screen 320 high gives title 12 and status 10. A
      // landscape screen 240 high gives 11 and 9.
      InitializeComponent();
    }

    /// <summary>
    /// Initialise status information.
    /// </summary>
    public void Initialise()
    {
      iStatusControl.Initialise();
    }

    /// <summary>
    /// Update GPRS status.
    /// </summary>
    /// <param name="aGprsColour">GPRS status indicator colour.</param>
    public void UpdateGprsStatus(Color aGprsColour)
    {
      iGprsColour = aGprsColour;
      // Repaints only the status letter area, not the title.
      InvalidateRect(new System.Drawing.Rectangle(GpsGprsStatusLeft, 0, iGsaWidth, Height));
    }

    /// <summary>
    /// Update GPS status.
    /// </summary>
    /// <param name="aGpsColour">GPS status indicator colour.</param>
    public void UpdateGpsStatus(Color aGpsColour)
    {
      iGpsColour = aGpsColour;
      InvalidateRect(new System.Drawing.Rectangle(GpsGprsStatusLeft, 0, iGsaWidth, Height));
    }

    /// <summary>
    /// Update Autoplot status.
    /// </summary>
    /// <param name="aAutoplotColour">Autoplot status indicator colour.</param>
    public void UpdateAutoplotStatus(Color aAutoplotColour)
    {
      iAutoplotColour = aAutoplotColour;
      InvalidateRect(new System.Drawing.Rectangle(GpsGprsStatusLeft, 0, iGsaWidth, Height));
    }

    /// <summary>
    /// Update emergency state.
    /// </summary>
    /// <param name="aMask">Mask of status bits to set.</param>
    /// <param name="aState">New values of status bits.</param>
    public void UpdateEmergencyStatus(EmergencyIndicatorFlags aMask, EmergencyIndicatorFlags aState)
    {
      // Bits in aMask are cleared, then aState is ORed in, so bits of aState outside aMask are set
      // too. Example: flags 0110, mask 0011 and state 0001 give 0101.
      iEmergencyFlags &= ~aMask;
      iEmergencyFlags |= aState;
      // Covers the emergency frame, which OnPaint draws iGsaWidth + 6 pixels wide.
      InvalidateRect(new System.Drawing.Rectangle(0, 0, iGsaWidth + 6, Height));
    }

    /// <summary>
    /// Called down the line from applications one second timer.
    /// </summary>
    public void OnUpdateTick()
    {
      // Check whether battery level needs to be redrawn.
      if (iBatteryIndicator.Visible)
      {
        // Visibility is set from UsingBattery in InitializeComponent.
        iBatteryIndicator.Percentage = Device.Current.BatteryChargePercentage();
      }

      // The whole bar is repainted only when the shown warning changes, since a warning replaces
      // the title.
      if (UpdateCurrentWarnings())
      {
        Invalidate();
      }
    }

    #region Control creation
    /// <summary>
    /// Create child controls.
    /// </summary>
    private void InitializeComponent()
    {
      ScreenLogistics screen = Device.Current.ScreenLogistics;
      int cx = screen.Width;
      int cy = screen.TitleBarHeight;
      int statusWidth = GetStatusBarWidth(cx);

			float tbfsize = 12f;
			float msfsize = 12f;
			if (screen.IsPortrait)
			{
				iHorizontalMargin = screen.Width / 80;

				tbfsize = screen.Height * 3 / 80;
				msfsize = screen.Height / 32;
			}
			else
			{
				iHorizontalMargin = 4 + screen.Width / 160;

				tbfsize = (screen.Height + 144) * 3 / 104;
				msfsize = (screen.Height + 48) / 32;
			}
			iFont = FontFactory.CreateFont(tbfsize, FontStyle.Regular);
			iStatusFont = FontFactory.CreateFont(msfsize, FontStyle.Bold);

      iStatusControl = new StatusControl();
      iMessageIndicator = new ImageControl();
      iBatteryIndicator = new BatteryIndicator();

      // The status control shown at the right of the title bar.
      iStatusControl.Theme = "StatusControl";
      iStatusControl.AnchorTo = Control.Anchor.Top | Control.Anchor.Left;
      iStatusControl.Location = new System.Drawing.Point(cx - statusWidth, 0);
      iStatusControl.Size = new System.Drawing.Size(statusWidth, cy);
      iStatusControl.Font = FontFactory.CreateFont(msfsize, FontStyle.Regular);
      iStatusControl.Padding = 5;

      // Icon indicating whether there are any messages waiting.
      iMessageIndicator.AnchorTo = Control.Anchor.Top | Control.Anchor.Left;
      iMessageIndicator.Location = new System.Drawing.Point(0, 2);
      iMessageIndicator.Size = new System.Drawing.Size(GSAWidthPercentage, cy - 4);
      iMessageIndicator.ImageAlignment = Alignment.Centre;
      iMessageIndicator.Image = "TitleBar.MessageIndicator";
      iMessageIndicator.Visible = false;

      // Battery indicator UI component.
      iBatteryIndicator.AnchorTo = Control.Anchor.Top | Control.Anchor.Left;
      iBatteryIndicator.Location = new System.Drawing.Point(0, 0);
      iBatteryIndicator.Size = new System.Drawing.Size(10, cy);
      iBatteryIndicator.Visible = Device.Current.UsingBattery();

      Location = new System.Drawing.Point(0, 0);
      Size = new System.Drawing.Size(cx, cy);

      // Child controls.
      Controls.Add(iStatusControl);
      Controls.Add(iMessageIndicator);
      Controls.Add(iBatteryIndicator);
    }
    #endregion Control creation

    #region Private implementation
    /// <summary>
    /// Calculate status bar width given width of whole title control.
    /// </summary>
    /// <param name="aControlWidth">Width of title control, in pixels.</param>
    /// <returns>Computed status bar width.</returns>
    private int GetStatusBarWidth(int aControlWidth)
    {
      // Example: a control 240 pixels wide gives a 72-pixel status control.
      return aControlWidth * StatusControlWidthPercentage / 100;
    }

    /// <summary>
    /// Calculate width of GPS/GPRS/Autoplot status box given width of whole title control.
    /// </summary>
    /// <param name="aControlWidth">Width of title control, in pixels.</param>
    /// <returns>Computed GSA width.</returns>
    private int GetGSAWidth(int aControlWidth)
    {
      // The status box is 15% of the width, but no wider than the text "GSA" in the status font.
      // Each letter then gets a third of it.
      int proposedWidth = aControlWidth * GSAWidthPercentage / 100;
      SizeF letterGSize = Painting.MeasureText("GSA", iStatusFont, true, Width);
      return System.Math.Min(proposedWidth, (int)letterGSize.Width);
    }

    /// <summary>
    /// Change between active/inactive appearance.
    /// </summary>
    /// <param name="aEnable">True if control should appear 'enabled', false to use 'disabled' theming information.</param>
    private void EnableTitleBar(bool aEnable)
    {
      // Only the theme key changes here; colours are read from it when painting.
      iTheme = (aEnable ? "TitleBar.Normal" : "TitleBar.Disabled");
      Invalidate();
    }

    /// <summary>
    /// Update the currently displayed warning message.
    /// </summary>
    /// <returns>True if there is any change in the displayed warning, false otherwise.</returns>
    private bool UpdateCurrentWarnings()
    {
      UserWarning lastDisplayWarning = iDisplayWarning;

      iCurrentWarnings = TaxiDataSource.Current.GetCurrentWarnings();

      if (iCurrentWarnings == UserWarning.None)
      {
        // Simple - no warnings to display at all.
        iDisplayWarning = UserWarning.None;
        iWarningTicks = 0;
      }
      else
      {
        // Ticker-tape  display.
        iWarningTicks++;

        // Each warning is shown for three ticks: the tick it was picked and two more. A warning
        // that has cleared is left at once. The flag moves left one bit at a time, wrapping to
        // PowerDisconnected, until it meets a set bit of iCurrentWarnings. This ends only if such
        // a bit can be reached from PowerDisconnected.
        while (iWarningTicks > 2 || (iDisplayWarning & iCurrentWarnings) == 0)
        {
          iWarningTicks = 0;
          iDisplayWarning = (UserWarning)((int)iDisplayWarning << 1);

          // Shifting past the top bit gives zero, which restarts the rotation.
          if (iDisplayWarning == 0)
          {
            iDisplayWarning = UserWarning.PowerDisconnected;
          }
        }
      }

      return (lastDisplayWarning != iDisplayWarning);
    }
    #endregion Private implementation

    #region Overrides
    /// <summary>
    /// Called when control enabled state is set.
    /// </summary>
    /// <param name="aEnable">New state.</param>
    protected override void OnEnabled(bool aEnable)
    {
      base.OnEnabled(aEnable);
      // GlobalUiDisable forces the disabled look even while this control is enabled.
      EnableTitleBar(aEnable && !GlobalUiDisable);
    }

    /// <summary>
    /// Called to repaint control.
    /// </summary>
    /// <param name="graphics">Graphics object for control.</param>
    /// <param name="x">X co-ordinate of control top-left on screen.</param>
    /// <param name="y">Y co-ordinate of control top-left on screen.</param>
    protected override void OnPaint(System.Drawing.Graphics graphics, int x, int y)
    {
      base.OnPaint(graphics, x, y);

      // Paint background.
      Rectangle rect = new Rectangle(x, y, Width, Height);
      Painting.GradientFill(graphics, rect, BackgroundColours, Painting.FillDirection.Vertical);

      // Size of each status symbol.
      int symbolWidth = iGsaWidth / 3;

      // Place indicator border.
      if ((iEmergencyFlags & EmergencyIndicatorFlags.On) != 0)
      {
        Rectangle indicatorRect = new Rectangle(x, y, iGsaWidth + 6, Height);
        // Green once a response has been received, dark red before that.
        System.Drawing.Color borderColour = ((iEmergencyFlags & EmergencyIndicatorFlags.ResponseReceived) != 0 ?
          System.Drawing.Color.Green : System.Drawing.Color.DarkRed);

        // Voice fills the box solid; otherwise a 2-pixel frame is drawn just inside its edge.
        if ((iEmergencyFlags & EmergencyIndicatorFlags.Voice) != 0)
        {
          Painting.SolidFill(graphics, indicatorRect, borderColour);
        }
        else
        {
          using (Pen borderPen = new Pen(borderColour, 2))
          {
            graphics.DrawRectangle(borderPen, indicatorRect.X + 1, indicatorRect.Y + 1,
              indicatorRect.Width - 3, indicatorRect.Height - 3);
          }
        }
      }

      // Show status indicators for GPS/GPRS/Autoplot.
      RectangleF gRect = new RectangleF(GpsGprsStatusLeft + 0 * symbolWidth, 0, symbolWidth, Height);
      Painting.DrawText(graphics, "G", ref gRect, iStatusFont, iGprsColour, Alignment.Centre, true, Wrapping.None);

      RectangleF sRect = new RectangleF(GpsGprsStatusLeft + 1 * symbolWidth, 0, symbolWidth, Height);
      Painting.DrawText(graphics, "S", ref sRect, iStatusFont, iGpsColour, Alignment.Centre, true, Wrapping.None);

      RectangleF aRect = new RectangleF(GpsGprsStatusLeft + 2 * symbolWidth, 0, symbolWidth, Height);
      Painting.DrawText(graphics, "A", ref aRect, iStatusFont, iAutoplotColour, Alignment.Centre, true, Wrapping.None);

      // Place title text.
      {
        // The title runs from the right of the status box to the left edge of the message
        // indicator.
        RectangleF textRect = new RectangleF(x + iHorizontalMargin + GpsGprsStatusLeft + iGsaWidth, y + iVerticalMargin,
          iMessageIndicator.Left - (x + iHorizontalMargin + GpsGprsStatusLeft + iGsaWidth),
          Height - (iVerticalMargin * 2));

        Painting.DrawText(graphics, Title, ref textRect, iFont, GetThemeColour("Title"), Alignment.Left, true, iTitleWrappingMode);
      }
    }

    /// <summary>
    /// Called to respond to control being resized.
    /// </summary>
    /// <param name="newSize">New Size of control.</param>
    /// <param name="oldSize">Old Size of control.</param>
    protected override void OnResized(Size newSize, Size oldSize)
    {
      base.OnResized(newSize, oldSize);

      // Order matters: the battery sits at the right edge, and the status control sits left of it,
      // or at the edge when the battery is hidden. The message indicator sits left of the status
      // control. Battery width is half its height and the indicator is square, replacing the
      // widths set in InitializeComponent.
      iBatteryIndicator.Width = iBatteryIndicator.Height / 2;
      iBatteryIndicator.Left = Width - iBatteryIndicator.Width;
      iStatusControl.Width = GetStatusBarWidth(newSize.Width);

      if (iBatteryIndicator.Visible)
      {
        iStatusControl.Left = iBatteryIndicator.Left - iStatusControl.Width;
      }
      else
      {
        iStatusControl.Left = Width - iStatusControl.Width;
      }

      iMessageIndicator.Width = iMessageIndicator.Height;
      iMessageIndicator.Left = iStatusControl.Left - iMessageIndicator.Width;

      // iGsaWidth is zero until the first resize.
      iGsaWidth = GetGSAWidth(Width);
    }

    #endregion Overrides
  }
}
