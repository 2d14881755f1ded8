/*
 * Draws a taxi meter panel from the shared TaxiDataSource meter data, and repaints whenever the
 * source raises a message, timetable or display change event. OnPaint shows one of two things: a
 * centred meter message, which takes priority, or, once a timetable has been received, the state,
 * distance, tariff, a tag and a fare. Each of these items is placed by CalcTextRect from
 * percentages of the control size. The wide flag chosen at construction picks between a two-row
 * layout and a stacked layout. A touch inside the control either toggles the static total/fare
 * mode shared by all meters, or brings the meter screen to the front.
 */
using System.Drawing;

using Zaltelio.Core.Threading;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Core;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Metrology;
namespace Zaltelio.Taxi.UI.Controls
{
    //=========================================================================
    ///	<summary>A control that displays the current meter state</summary>
    public class Meter : Panel
    {
        /// <summary>
        /// The message font is set only through SetListViewFonts; the other three fonts are set
        /// through their properties, as CreateSmallMeter does.
        /// </summary>
        private Font iMessageFont  = FontFactory.DefaultFont;   
        private Font iDetailsFont  = FontFactory.DefaultFont;   
        private Font iExtrasFont   = FontFactory.DefaultFont;   
        private Font iFareFont     = FontFactory.DefaultFont;

        /// <summary>
        /// Horizontal inset in pixels, applied on both the left and right by CalcTextRect and by
        /// the message rectangle; it does not affect vertical placement.
        /// </summary>
        private int iBorderMargin = 5;
 
        /// <summary>
        /// Row heights for the stacked (non-wide) layout, as percentages of control height. State,
        /// tariff and tag stack at 0, 14 and 28, so the fare row starts at 42 and its 58 fills the
        /// rest up to 100.
        /// </summary>
        const int DetailsLineHeightPercentage   = 14;
        const int ExtrasLineHeightPercentage    = 21;
        const int FareLineHeightPercentage      = 58;

        /// <summary>
        /// Wide layout columns as percentages of the inner width. State and tag share the top half
        /// (0-25 and 30-43), tariff takes 0-43 of the bottom half, the fare spans the full height
        /// at 45-78, and distance and extras are stacked at 80-100.
        /// </summary>
        const int WideDisplayStateLeftPercentage     = 0;
        const int WideDisplayTagLeftPercentage       = 30;
        const int WideDisplayTariffLeftPercentage    = 0;
        const int WideDisplayFareLeftPercentage      = 45;
        const int WideDisplayExtrasLeftPercentage    = 80;

        const int WideDisplayStateWidthPercentage    = 25;
        const int WideDisplayTagWidthPercentage      = 13;
        const int WideDisplayTariffWidthPercentage   = 43;
        const int WideDisplayFareWidthPercentage     = 33;
        const int WideDisplayExtrasWidthPercentage   = 20;

        /// <summary>
        /// Fixed at construction; it picks which set of percentages every Draw method passes to
        /// CalcTextRect.
        /// </summary>
        private bool iWideDisplay = false;
        /// <summary>
        /// Static, so toggling it on one meter changes what every Meter instance shows on its next
        /// paint.
        /// </summary>
        private static bool iShowTotal = false;

        /// <summary>
        /// Pixels at each edge where a touch is ignored by OnLeftMouseDown.
        /// </summary>
        private const int HitTestMargin = 8;

        public int BorderMargin
        {
            get { return iBorderMargin; }
            set { iBorderMargin = value; }
        }

        //---------------------------------------------------------------------
        /// <summary>The font used in the details panel</summary>
        public Font DetailsFont
        {
            get { return iDetailsFont; }
            set { iDetailsFont = value; }
        }
    
        //---------------------------------------------------------------------
        /// <summary>The font used in the extras panel</summary>
        public Font ExtrasFont
        {
            get { return iExtrasFont; }
            set { iExtrasFont = value; }
        }
        
        //---------------------------------------------------------------------
        /// <summary>The font used in the fare panel</summary>
        public Font FareFont
        {
            get { return iFareFont; }
            set { iFareFont = value; }
        }
        
        //---------------------------------------------------------------------
        /// <summary>The normal colour of the text drawn by this control</summary>
        public Color TextColour
        {
            get
            {
                // The configuration is read on every access, so a changed setting takes effect at
                // the next paint without recreating the control.
                if (Configuration.Current.Misc.AlternativeMeterColour)
                    return GetThemeColour(@"TextAlternative");
                else
                    return GetThemeColour(@"Text");
            }
        }
        
        //---------------------------------------------------------------------
        /// <summary>The colour of messages drawn by this control</summary>
        public Color MessageColour
        {
            get { return GetThemeColour(@"Message"); }
        }

        //---------------------------------------------------------------------
        /// <summary>Creates a new meter control</summary>
        public Meter(bool aWideDisplay)
        {
            // Theme colours looked up by GetThemeColour come from the Meter theme.
            iTheme = @"Meter";
            iWideDisplay = aWideDisplay;

            // All three handlers simply repaint the whole control; OnPaint reads the data again
            // rather than taking it from the event.
            TaxiDataSource.Current.MeterMessageChanged    += RefreshMessage;
            TaxiDataSource.Current.MeterData.MeterTimetableChanged += RefreshTimetable;
            TaxiDataSource.Current.MeterData.MeterDisplayChanged   += OnMeterDisplayChanged;
        }

        //---------------------------------------------------------------------
        /// <summary>Creates a small Meter.</summary>
        /// <param name="aRect">
        /// The rectangle in which the meter can be positioned. This rectangle
        /// is updated to exclude the area that the meter occupies.
        /// </param>
        /// <returns>
        /// If no meter is configured in the current configuration, null is returned.
        /// </returns>
        public static Meter CreateSmallMeter(ref Rectangle aRect)
        {
            ScreenLogistics screen = Device.Current.ScreenLogistics;
            Meter meter = null;

            // When no meter is configured, aRect is left untouched and null is returned, so
            // callers must check the result.
            if (Configuration.Current.Meter.UsingMeter)
            {
                int height     = screen.MeterHeight;
                // The integer division happens before the conversion to float, so sizes are
                // truncated. For a height of 60, the details font is 420/26 = 16, the fare font is
                // 480/13 = 36 and the border margin is 80/24 = 3.
                float detailsFontSize  = (height * 7) / 26;
                float fareFontSize     = (height * 8) / 13;

                meter = new Meter(true);
                meter.BorderMargin = (height + 20) / 24;
                meter.DetailsFont  = FontFactory.CreateFont(detailsFontSize, FontStyle.Bold);
                meter.ExtrasFont   = FontFactory.CreateFont(detailsFontSize, FontStyle.Bold);
                meter.FareFont     = FontFactory.CreateFont(fareFontSize, FontStyle.Bold);
                meter.Location     = aRect.Location;
                meter.Size         = new Size(aRect.Width, height);

                // The meter takes the top strip of aRect, and the caller's rectangle shrinks from
                // the top by the meter height, leaving the space below for other controls.
                aRect.Y += height;
                aRect.Height -= height;
            }

            return meter;
        }

        //---------------------------------------------------------------------
        /// <summary>Refreshes the message</summary>
        public void RefreshMessage()
        {
            Refresh();
        }
        //---------------------------------------------------------------------
        /// <summary>Refreshes the fare timetable</summary>
        public void RefreshTimetable()
        {
            Refresh();
        }

        //---------------------------------------------------------------------
        private void OnMeterDisplayChanged(MeterChangeFlags aFlags)
        {
            // The change flags are ignored; any display change repaints everything.
            Refresh();
        }

        //---------------------------------------------------------------------
        /// <summary>Sets the message font</summary>
        /// <param name="aFont">The font to set</param>
        public override void SetListViewFonts(Font aFont)
        {
            // Stored so that the meter message is drawn with the same font given to list views.
            iMessageFont = aFont;

            // Call the base class to ensure all child controls are also configured
            base.SetListViewFonts(aFont);
        }
        
        //---------------------------------------------------------------------
        /// <summary>
        /// Calculates a text rectangle from percentages of the control's size
        /// </summary>
        private void CalcTextRect(
            ref RectangleF aRect,
            int aX, int aY,
            int aLeftPercentage, int aTopPercentage,
            int aWidthPercentage, int aHeightPercentage
            )
        {
            // Horizontal values are percentages of the width inside both border margins, vertical
            // ones of the full height, with integer division throughout. Take a 400x60 control
            // with margin 5 and the wide fare column (45, 0, 33, 100): the inner width is 390, X =
            // aX + 5 + 175, Y = aY, Width = 128 (12870/100 truncated) and Height = 60.
            int width  = Width - (iBorderMargin * 2);
            int height = Height;

            aRect.X      = (float)(aX + iBorderMargin + (width * aLeftPercentage) / 100);
            aRect.Y      = (float)(aY + (height * aTopPercentage) / 100);
            aRect.Width  = (float)((width * aWidthPercentage) / 100);
            aRect.Height = (float)((height * aHeightPercentage) / 100);
        }

        //---------------------------------------------------------------------
        private void DrawState(Graphics graphics, int x, int y)
        {
            string meterStateText = GetMeterState();
            RectangleF textRect = new RectangleF(); 
            
            // Wide: the left quarter of the top half. Stacked: the first 14 percent row of the
            // left half.
            if (this.iWideDisplay)
                CalcTextRect(ref textRect, x, y, WideDisplayStateLeftPercentage, 0, WideDisplayStateWidthPercentage, 50);
            else
                CalcTextRect(ref textRect, x, y, 0, 0, 50, DetailsLineHeightPercentage);

            Painting.DrawText(graphics, 
                meterStateText, 
                ref textRect,
                iDetailsFont, 
                TextColour, 
                Painting.Alignment.Left,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }

        //---------------------------------------------------------------------
        /// <summary>Draws the name of the tariff</summary>
        private void DrawTariff(Graphics graphics, int x, int y)
        {
            RectangleF textRect = new RectangleF();
            
            string tariffText;

            // A fixed price replaces the tariff name and any surge text entirely; only the waiting
            // indicator may still be appended.
            if (TaxiDataSource.Current.MeterData.UsingFixedPrice)
            {
                tariffText = Locale.Current.Translations[@"Meter.FixedPrice"];
            }
            else
            {
                string tariffName = TaxiDataSource.Current.MeterData.TariffName;
                float surgePercentage = TaxiDataSource.Current.MeterData.SurgePercentage;
                // The format puts an explicit sign on the surge and keeps up to two decimals, so
                // 12.5 becomes +12.5 and -5 stays -5. A zero surge leaves the name unchanged.
                if (surgePercentage != 0.0f)
                {
                    tariffName = Locale.Current.Translations.Format("Meter.SurgeFormat", tariffName, surgePercentage.ToString(@"+0.##;-0.##"));
                }
                tariffText = Locale.Current.Translations[@"Meter.TariffTag"] + @" " + tariffName;
            }

            if (TaxiDataSource.Current.MeterData.ShowWaitingIndicator)
            {
                tariffText = tariffText + @" " + Locale.Current.Translations[@"Meter.WaitingIndicator"];
            }

            // Wide: the bottom half, left 43 percent. Stacked: the second row of the left half.
            if (iWideDisplay)
                CalcTextRect(ref textRect, x, y, WideDisplayTariffLeftPercentage, 50, WideDisplayTariffWidthPercentage, 50);
            else
                CalcTextRect(ref textRect, x, y, 0, DetailsLineHeightPercentage, 50, DetailsLineHeightPercentage);

            Painting.DrawText(graphics, 
                tariffText, 
                ref textRect,
                iDetailsFont, 
                TextColour, 
                Painting.Alignment.Left,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }

        //---------------------------------------------------------------------
        private void DrawDistance(Graphics graphics, int x, int y)
        {
            string distanceText   = TaxiDataSource.Current.MeterData.DistanceDisplay;
            RectangleF textRect = new RectangleF();

            // Distance sits in the right-hand column and is right-aligned. When wide it takes the
            // top half of the extras column; when stacked, the first 21 percent row of the right
            // half.
            if (iWideDisplay)
                CalcTextRect(ref textRect, x, y, WideDisplayExtrasLeftPercentage, 0, WideDisplayExtrasWidthPercentage, 50);
            else
                CalcTextRect(ref textRect, x, y, 50, 0, 50, ExtrasLineHeightPercentage);

            Painting.DrawText(graphics, 
                distanceText, 
                ref textRect,
                iExtrasFont, 
                TextColour, 
                Painting.Alignment.Right,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }
       
        //---------------------------------------------------------------------
        /// <summary>Draws the fare tag</summary>
        private void DrawTag(Graphics aGraphics, int aX, int aY, string aTag)
        {
            // aTag is a translation key, either the total tag or the fare tag, chosen by OnPaint.
            string tagText   = Locale.Current.Translations[aTag];
            RectangleF textRect = new RectangleF();
              
            if (iWideDisplay)
                CalcTextRect(ref textRect, aX, aY, WideDisplayTagLeftPercentage, 0, WideDisplayTagWidthPercentage, 50);
            else
                CalcTextRect(ref textRect, aX, aY, 0, 28, 50, DetailsLineHeightPercentage);

            Painting.DrawText(aGraphics, 
                tagText, 
                ref textRect,
                iDetailsFont, 
                TextColour, 
                Painting.Alignment.Left,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }

        //---------------------------------------------------------------------
        /// <summary>Draws the extras display</summary>
        private void DrawExtras(Graphics graphics, int x, int y)
        {
            // The prefix translation is joined without a separator, so any spacing must be part of
            // the translated prefix.
            string extrasText = Locale.Current.Translations[@"Meter.ExtrasPrefix"] + TaxiDataSource.Current.MeterData.ExtrasDisplay;
            RectangleF textRect = new RectangleF();

            if (iWideDisplay)
                CalcTextRect(ref textRect, x, y, WideDisplayExtrasLeftPercentage, 50, WideDisplayExtrasWidthPercentage, 50);
            else
                CalcTextRect(ref textRect, x, y, 50, ExtrasLineHeightPercentage, 50, ExtrasLineHeightPercentage);

            Painting.DrawText(graphics, 
                extrasText, 
                ref textRect,
                iExtrasFont,
                TextColour, 
                Painting.Alignment.Right,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }

        //---------------------------------------------------------------------
        /// <summary>Draws the total fare</summary>
        private void DrawFare(Graphics aGraphics, int aX, int aY, string aFare)
        {
            RectangleF textRect = new RectangleF();

            // Wide: the fare spans the full height in the middle column. Stacked: it fills the
            // full inner width below the three detail rows, from 42 to 100 percent.
            if (iWideDisplay)
                CalcTextRect(ref textRect, 
                    aX, 
                    aY, 
                    WideDisplayFareLeftPercentage,
                    0,
                    WideDisplayFareWidthPercentage,
                    100
                    );
            else
                CalcTextRect(ref textRect, 
                    aX, 
                    aY, 
                    0,
                    42, 
                    100, 
                    FareLineHeightPercentage
                    );

            Painting.DrawText(aGraphics, 
                aFare, 
                ref textRect,
                iFareFont,
                TextColour, 
                Painting.Alignment.Left,
                true,
                Painting.Wrapping.EndEllipsis
                );
        }
        
        //---------------------------------------------------------------------
        /// <summary>
        /// Returns the text for the current meter state: for hire, stopped or hired.
        /// </summary>
        private string GetMeterState()
        {
            // There are three states: meter off is for hire, on and charging is hired, and on but
            // not charging is stopped. The private hire type only changes the two hire texts, not
            // stopped.
            if (TaxiDataSource.Current.MeterData.MeterOn)
            {
                if (TaxiDataSource.Current.MeterData.MeterCharging)
                {
                    // For private hire meters erase TAXI from the HIRED state
                    if (Configuration.Current.Meter.MeterType == MeterType.GpsPrivateHire )
                       return Locale.Current.Translations["Meter.HiredPrivateState"];
                    else
                        return Locale.Current.Translations["Meter.HiredState"];
                }
                else
                    return Locale.Current.Translations["Meter.StoppedState"];
            }
            else
            {
                // For private hire meters erase TAXI from the FOR HIRE state
                if (Configuration.Current.Meter.MeterType == MeterType.GpsPrivateHire)
                    return Locale.Current.Translations["Meter.ForHirePrivateState"];
                else
                    return Locale.Current.Translations["Meter.ForHireState"];
            }
        }

        //---------------------------------------------------------------------
        /// <summary>Returns the meter message to display</summary>
        private string GetMeterMessage()
        {
            string messageKey = string.Empty;

            switch (TaxiDataSource.Current.MeterMessage)
            {
                case MeterMessage.NotAvailable:     messageKey = @"Meter.NotAvailable"; break;
                case MeterMessage.NotInitialised:   messageKey = @"Meter.NotInitialised"; break;
                case MeterMessage.NotCalibrated:    messageKey = @"Meter.NotCalibrated"; break;
                case MeterMessage.Disabled:         messageKey = @"Meter.Disabled"; break;
                case MeterMessage.InvalidGps:       messageKey = @"Meter.InvalidGps"; break;
                case MeterMessage.CheckPrinter:     messageKey = @"Meter.CheckPrinter"; break;                
            }

            return Locale.Current.Translations[messageKey];
        }

        //---------------------------------------------------------------------
        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            // The base panel paints first, so the text is drawn on top of it.
            base.OnPaint(graphics, x, y);
                      
            // A meter message takes priority over all meter data. If there is no message and no
            // timetable yet, only the base panel is painted.
            if (TaxiDataSource.Current.ShowMeterMessage)
            {
                // Print the meter message
                RectangleF criteria = new RectangleF();
                // The message uses the full height and the width inside the border margins, and is
                // centred.
                criteria.X = x + iBorderMargin;
                criteria.Y = y;
                criteria.Width  = Width - (iBorderMargin * 2);
                criteria.Height = Height;

                Painting.DrawText(graphics, 
                    GetMeterMessage(),
                    ref criteria,
                    iMessageFont,
                    MessageColour,
                    Painting.Alignment.Centre,
                    false,
                    Painting.Wrapping.EndEllipsis
                    );
            }
            else if (TaxiDataSource.Current.MeterData.TimetableReceived)
            {
                DrawState(graphics, x, y);
                DrawDistance(graphics, x, y);
                DrawTariff(graphics, x, y);
                
                // Total mode shows the total under the total tag and leaves out extras; fare mode
                // shows the fare tag, extras and fare. Both modes share the state, distance and
                // tariff.
                if (iShowTotal)
                {
                    DrawTag(graphics, x, y, @"Meter.TotalTag");
                    DrawFare(graphics, x, y, TaxiDataSource.Current.MeterData.TotalDisplay);
                }
                else
                {
                    DrawTag(graphics, x, y, @"Meter.FareTag");
                    DrawExtras(graphics, x, y);
                    DrawFare(graphics, x, y, TaxiDataSource.Current.MeterData.FareDisplay);
                }
            }
        }

        //---------------------------------------------------------------------
        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);

            // The band of HitTestMargin pixels around the edge is excluded; for a width of 400,
            // only x from 8 to 391 counts.
            if (x >= HitTestMargin &&
                x < Width - HitTestMargin &&
                y >= HitTestMargin &&
                y < Height - HitTestMargin
                )
            {
                // Allow cycle between settings on Meter screen only
                if (TaxiDataSource.Current.WindowManager.FrontScreenName == "MeterScreen" || TaxiDataSource.Current.WindowManager.PopUpsVisible)
                {
                    if (!TaxiDataSource.Current.ShowMeterMessage)
                    {
                        PlayClickSound();
                        // The static field is flipped, so other meters pick up the change when
                        // they next repaint; only this one is refreshed now.
                        Meter.iShowTotal = !Meter.iShowTotal;
                        Refresh();
                    }
                }
                else
                {
                    // Go to MeterScreen
                    PlayClickSound();
                    TaxiDataSource.Current.WindowManager.BringToFront(@"MeterScreen");
                }
            }
        }
    }
}
