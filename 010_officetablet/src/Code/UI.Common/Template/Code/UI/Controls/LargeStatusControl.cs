namespace Zaltelio.UI.Controls
{
    using Zaltelio.Devices;
    using Zaltelio.Locales;
    using Zaltelio.Taxi.Data;
    using Zaltelio.UI.Drawing;
    using System;
    using System.Drawing;

    /// <summary>
    /// Provides a large scalable Mdt status control
    /// </summary>
    internal class LargeStatusControl : Panel
    {
        #region Constants

        private const int KMaxCellRatio = 8;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LargeStatusControl" /> class.
        /// </summary>
        public LargeStatusControl()
        {
            InitializeComponent();

            // any status change from the shared MdtStatus repaints this control.
            MdtStatus.Instance.MdtStatusChanged += OnMdtStatusChanged;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Action that will occur when a control is invalidated.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="x">The x coordinate of the displayed region's top-left corner.</param>
        /// <param name="y">The y coordinate of the displayed region's top-left corner.</param>
        protected override void OnPaint(System.Drawing.Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            // ensure the object is initialised
            if (iFont == null || !MdtStatus.Instance.Initialised)
            {
                // nothing beyond the base frame is drawn until the font exists and the status is
                // initialised.
                return;
            }

            // two display modes, clear and plus queue positions
            if (MdtStatus.Instance.Working)
            {
                // do we have multiple queue positions to show?
                if (MdtStatus.Instance.QueuePositions != null)
                {
                    PaintQueuePositions(graphics, x, y);
                }
                else
                {
                    // single position
                    RectangleF layoutRect = new RectangleF();
                    Color textColour = GetThemeColour("Text");

                    string zoneText = GetZoneText();
                    string posStatusText = GetPosStatusText();

                    // with no zone, the status text takes the full height instead of the lower
                    // half.
                    if (zoneText.Length > 0)
                    {
                        CalcTextRect(ref layoutRect, x, y, 0, 0, 100, 50);
                        Drawing.Painting.DrawText(graphics, zoneText, ref layoutRect, iFont, textColour,
                                                    Drawing.Painting.Alignment.Centre, true, Drawing.Painting.Wrapping.None);

                        CalcTextRect(ref layoutRect, x, y, 0, 50, 100, 50);
                        Drawing.Painting.DrawText(graphics, posStatusText, ref layoutRect, iFont, textColour,
                                                    Drawing.Painting.Alignment.Centre, true, Drawing.Painting.Wrapping.None);
                    }
                    else
                    {
                        CalcTextRect(ref layoutRect, x, y, 0, 0, 100, 100);
                        Drawing.Painting.DrawText(graphics, posStatusText, ref layoutRect, iFont, textColour,
                                                    Drawing.Painting.Alignment.Centre, true, Drawing.Painting.Wrapping.None);
                    }
                }
            }
        }

        #endregion

        #region method

        /// <summary>
        /// the font is sized from the screen. In landscape, Width 800 gives 800/32 + 5 = 30. In
        /// portrait, Height 640 gives 640*9/160 = 36.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics sl = Device.Current.ScreenLogistics;

            // base control could have corners if in landscape
            int arcSize = KMaxCellRatio;

            // border margin set to control padding, smaller devices have smaller margin
            int borderMargin = sl.ControlPadding;

            // calculate the text size
            // ~ same size as grid buttons
            float fontSize = (sl.Width / 32) + 5;

            // if in portrait then do not use corners and full height text
            if (sl.IsPortrait)
            {
                arcSize = 0;
                fontSize = (sl.Height * 9) / 160;
            }

            // store values
            this.Theme = "LargeStatusControl";
            this.FrameThickness = 1;
            this.CornerArcSize = arcSize;
            iBorderMargin = borderMargin;
            iFont = FontFactory.CreateFont(fontSize, FontStyle.Regular);
        }

        #region painting

        /// <summary>
        /// display multiple queue positions
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="x">The x coordinate of the displayed region's top-left corner.</param>
        /// <param name="y">The y coordinate of the displayed region's top-left corner.</param>
        private void PaintQueuePositions(Graphics graphics, int x, int y)
        {
            // index 0 is our own position, so the loop below reads QueuePositions[index - 1].
            int displayCount = MdtStatus.Instance.QueuePositions.Count + 1; // always include our position
            int rows = 1;
            int cols;

            // calculate the number of rows to display, start with a row count of one and increase until we reach
            // a ratio of width to height to KMaxCellRatio.
            while ((this.Width / rows) / (this.Height / (cols = ((displayCount + (rows - 1)) / rows))) > KMaxCellRatio)
            {
                rows++;
            }

            // calc the cell widths
            int cellWidth = (this.Width - iBorderMargin) / rows;
            int cellHeight = (this.Height - iBorderMargin) / cols;

            // start location
            RectangleF layoutRect = new RectangleF();
            layoutRect.X = x + iBorderMargin;
            layoutRect.Y = y + iBorderMargin;
            // subtracting the margin again leaves a gap between neighbouring cells.
            layoutRect.Width = cellWidth - iBorderMargin;
            layoutRect.Height = cellHeight - iBorderMargin;

            // display our position first
            Color textColour = GetThemeColour("Text");
            string text = MdtStatus.Instance.ZoneName + ": " + MdtStatus.Instance.PositionText;
            Drawing.Painting.DrawText(graphics, text, ref layoutRect, iFont, textColour,
                                        Drawing.Painting.Alignment.CentreLeft, true, Drawing.Painting.Wrapping.None);

            // display positions in other zones
            for (int index = 1; index < displayCount; index++)
            {
                QueuePosition pos = MdtStatus.Instance.QueuePositions[index - 1];

                // cells fill one vertical strip of "cols" cells, top to bottom, before moving
                // right. With cols = 2, index 1 is (0,1) and index 2 is (1,0). Index 0 is our own
                // cell at (0,0).
                int colIndex = index / cols;
                int rowIndex = index - (colIndex * cols);

                layoutRect.X = x + iBorderMargin + (colIndex * cellWidth);
                layoutRect.Y = y + iBorderMargin + (rowIndex * cellHeight);

                text = pos.ZoneName + ": " + pos.PositionText;
                Drawing.Painting.DrawText(graphics, text, ref layoutRect, iFont, textColour,
                                            Drawing.Painting.Alignment.CentreLeft, true, Drawing.Painting.Wrapping.None);
            }
        }

        private void CalcTextRect(ref RectangleF aRect, int aX, int aY, int aLeftPercentage, int aTopPercentage,
                                        int aWidthPercentage, int aHeightPercentage)
        {
            int width = this.Width - (iBorderMargin * 2);
            int height = this.Height - (iBorderMargin * 2);

            // percentages apply to the area inside the border. Integer division truncates before
            // the cast, e.g. inner width 190 at 50% gives 95.
            aRect.X = (float)(aX + iBorderMargin + ((width * aLeftPercentage) / 100));
            aRect.Y = (float)(aY + iBorderMargin + ((height * aTopPercentage) / 100));
            aRect.Width = (float)((width * aWidthPercentage) / 100);
            aRect.Height = (float)((height * aHeightPercentage) / 100);
        }

        #endregion

        #region helpers

        private string GetZoneText()
        {
            short zoneNo = MdtStatus.Instance.Zone;
            // zone 0 means no zone, so GetZoneText returns empty text.
            if (zoneNo != 0)
            {
                return string.Format("{0} - {1}", zoneNo, MdtStatus.Instance.ZoneName);
            }

            return string.Empty;
        }

        private string GetPosStatusText()
        {
            if (MdtStatus.Instance.Busy)
            {
                return Locale.Current.Translations["StatusMessage.Busy"];
            }

            string statusMessage = Locale.Current.Translations["StatusMessage.Clear"];
            string posTag = Locale.Current.Translations["StatusMessage.PosTag"];

            // three spaces separate the clear message from the position tag.
            return string.Format("{0}   {1} {2}", statusMessage, posTag, MdtStatus.Instance.PositionText);
        }

        private void OnMdtStatusChanged()
        {
            Invalidate();
        }

        #endregion

        #region members

        int iBorderMargin;
        Font iFont;

        #endregion
        #endregion
    }
}
