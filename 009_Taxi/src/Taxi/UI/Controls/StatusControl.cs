/*
 * Shows the driver status as a busy, clear or pre-pickup image at the right edge, with a position
 * letter or text over it and the zone name to its left. All of these are read from MdtStatus at
 * paint time. The control repaints on every MdtStatus change and, once Initialise has run with a
 * fare calculator configured, on every meter on/off event. Nothing at all is drawn until the
 * status is both initialised and working.
 */
using System;
using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices;
using Zaltelio.Core;

namespace Zaltelio.Taxi.UI.Controls
{
    //=========================================================================
    /// <summary>A control that displays the current status information</summary>
    public class StatusControl : Control
    {
        /// <summary>
        /// Used for both the position text and the zone name.
        /// </summary>
        private Font iFont = null;
        /// <summary>
        /// Gap in pixels between the image and the right edge, also subtracted on each side when
        /// sizing the zone name column.
        /// </summary>
        private int iPadding = 0;

        public Font Font { get { return iFont; } set { iFont = value; } }
        public int Padding { get { return iPadding; } set { iPadding = value; } }

        protected Bitmap BusyClearImage
        {
            get 
            {
                // Choose the busy/clear image
                if (MdtStatus.Instance.Busy)
                {
                    // SER121 use alternative image at start of job
                    if (Configuration.Current.Misc.ShowPrePobStatus  && !MdtStatus.Instance.PickedUp)
                        return GetThemeImage(@"PrePobImage", Width, Height);
                    else
                      return  GetThemeImage(@"BusyImage", Width, Height);
                }
                else
                    return GetThemeImage(@"ClearImage", Width, Height);
            }
        }

        protected Color PositionTextColour
        {
            get
            {
                return GetThemeColour(@"PositionText");
            }
        }

        protected Color ZoneTextColour
        {
            get
            {
                return GetThemeColour(@"ZoneText");
            }
        }



        public StatusControl()
        {
            iTheme = @"StatusControl";
            iPadding = 0;

            // Subscribed here so that status changes cause a repaint from the start; meter events
            // are subscribed separately in Initialise.
            MdtStatus.Instance.MdtStatusChanged += OnMdtStatusChanged;
        }

        //---------------------------------------------------------------------
        public void Initialise()
        {
            // get notifications from the Meter if we have one.
            if (Configuration.Current.Meter.UsingFareCalculator)
                TaxiDataSource.Current.MeterData.MeterOnOff += OnMeterOnOff;
        }

        //---------------------------------------------------------------------
        protected override void OnPaint(Graphics aGraphics, int x, int y)
        {
            if (MdtStatus.Instance.Initialised && MdtStatus.Instance.Working)
            {
                base.OnPaint(aGraphics, x, y);

                //Draw the busy/clear image
                Bitmap busyClearImage = BusyClearImage;
                // If the theme yields no image, neither text is drawn either.
                if (busyClearImage != null)
                {
                    Rectangle statusImageRect = new Rectangle();
                    // The image is right-aligned with an iPadding gap and vertically centred; for
                    // Height 40 and a 32-high image, Y = y + 20 - 16 = y + 4.
                    statusImageRect.X = x + Width - (busyClearImage.Width + iPadding);
                    statusImageRect.Y = y + ((Height / 2) - (busyClearImage.Height / 2));
                    statusImageRect.Width  = busyClearImage.Width;
                    statusImageRect.Height = busyClearImage.Height;

                    Painting.TransparentBlt(aGraphics, busyClearImage, statusImageRect, Painting.TransparentColour);

                    // Draw the zone position text
                    string positionText = null;
                    // The meter indicator shows M even when busy. Otherwise position text appears
                    // only when not busy, so a busy status without the indicator shows no text
                    // over the image.
                    if (MdtStatus.Instance.MeterIndicator)
                    {
                        positionText = "M";
                    }
                    else if (!MdtStatus.Instance.Busy)
                    {
                        positionText = MdtStatus.Instance.PositionText;
                    }
                    if (positionText != null)
                    {
                        RectangleF textRect = new RectangleF();
                        textRect.X = statusImageRect.Left;
                        textRect.Y = statusImageRect.Top;
                        textRect.Width = statusImageRect.Width;
                        textRect.Height = statusImageRect.Height;

                        Painting.DrawText(aGraphics,
                            positionText,
                            ref textRect,
                            iFont,
                            PositionTextColour,
                            Painting.Alignment.Centre,
                            true,
                            Painting.Wrapping.EndEllipsis
                        );
                    }

                    // Draw zone name
                    RectangleF zoneRect = new RectangleF();
                    zoneRect.X = x;
                    zoneRect.Y = y;
                    // The zone name gets the space to the left of the image, minus padding on both
                    // sides. It is right-aligned so it sits against the image.
                    zoneRect.Width = Width - (busyClearImage.Width + Padding * 2);
                    zoneRect.Height = Height;

                    string zoneNameText = MdtStatus.Instance.ZoneName.Trim();

                    Painting.DrawText(aGraphics,
                        zoneNameText,
                        ref zoneRect,
                        iFont,
                        ZoneTextColour,
                        Painting.Alignment.Right,
                        true,
                        Painting.Wrapping.EndEllipsis
                    );
                }
            }        
        }

        //---------------------------------------------------------------------
        private void OnMdtStatusChanged()
        {
            Invalidate();
        }

        //---------------------------------------------------------------------
        private void OnMeterOnOff(bool aMeterOn)
        {
            Invalidate();
        }
    }
}
