using System;
using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Touch-sensitive progress bar.
	/// </summary>
	public class ProgressBar : Panel
	{
		// Attributes
		private int iMinValue;
		private int iMaxValue;
		private int iCurrentValue;
		private int iPreviousXCoord;

		/// <summary>
		/// Min value.
		/// </summary>
		public int MinValue
		{
			get
			{
				return iMinValue;
			}
			set
			{
				iMinValue = value;
			}
		}

		/// <summary>
		/// Max value.
		/// </summary>
		public int MaxValue
		{
			get
			{
				return iMaxValue;
			}
			set
			{
				iMaxValue = value;
			}
		}

		/// <summary>
		/// Current value.
		/// </summary>
		public int CurrentValue
		{
			get
			{
				return iCurrentValue;
			}
			set
			{
				iCurrentValue = value;
			}
		}

		/// <summary>
		/// Progress fill colour gradient.
		/// </summary>
		public GradientColours ProgressFillColours
		{
			get
			{
				Color startColour = this.GetThemeColour("ProgressFill.Start");
				Color endColour = this.GetThemeColour("ProgressFill.End");
				return new GradientColours(startColour, endColour);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProgressBar()
		{
			// Default theme; Slider replaces it in its own constructor.
			iTheme = "ProgressBar";

			iMinValue = 0;
			// With min equal to max the fill is drawn at full width until a range is set.
			iMaxValue = 0;
			iCurrentValue = 0;
			// -1 means no previous x is known, so Update repaints the whole control.
			iPreviousXCoord = -1;
		}

		/// <summary>
		/// Updates the region of the TouchProgressBar that has been changed.
		/// The given point is used to calculate the new region to paint.
		/// </summary>
		/// <param name="x">Last known x coordinate within the TouchProgressBar's client area.</param>
		/// <param name="y">Last known y coordinate within the TouchProgressBar's client area.</param>
		protected void Update(int x, int y)
		{
			//We can't calculate the region to update, so update the whole control.
			if (this.iPreviousXCoord == -1)
			{
				Invalidate();
				return;
			}

			//Calculate the region to update.
			Rectangle rect = new Rectangle();
			// The dirty strip runs between the previous and the new x, for the full control
			// height. For example, previous 40 and new 25 give X 25 and Width 15.
			rect.X = Math.Min(this.iPreviousXCoord, x);
			rect.Y = y;
			rect.Width = Math.Max(this.iPreviousXCoord, x) - Math.Min(this.iPreviousXCoord, x);
			rect.Height = this.Height;
			InvalidateRect(rect);
		}

		private int CalculateFillWidth()
		{
			//Avoid a divide-by-zero; otherwise fall back to the full width.
			if (this.iMaxValue != this.iMinValue)
			{
				//Calculate
				int newVal = (Width * (iCurrentValue - iMinValue) / (iMaxValue - iMinValue));

				//If this is true, then we're in bounds, so return this new val
				if (0 <= newVal && newVal <= this.Width )
					return newVal;
			}
			return this.Width;
		}

		/// <summary>
		/// Paints the TouchProgressBar.
		/// </summary>
		/// <param name="graphics">Where to paint.</param>
		/// <param name="x">X coordinate to paint at.</param>
		/// <param name="y">Y coordinate to paint at.</param>
		protected override void OnPaint(Graphics graphics, int x, int y)
		{
			//Create the off-screen bitmap
			using (Bitmap bitmap = new Bitmap(Width, Height))
			{
				using (Graphics offScreenG = Graphics.FromImage(bitmap))
				{
					//Draw the background
					Rectangle bgRect = new Rectangle(0, 0, Width, Height);
					Painting.GradientFill(offScreenG, bgRect, this.BackgroundColours, Painting.FillDirection.TopToBottom);

					//Draw the fill background
					Rectangle fillRect = new Rectangle(0, 0, CalculateFillWidth(), Height);
					Painting.GradientFill(offScreenG, fillRect, this.ProgressFillColours, Painting.FillDirection.TopToBottom);
					//Add a vertical line down the right side of the progress fill
					using (Pen indicatorPen = new Pen(this.BorderColour, this.FrameThickness))
					{
						// The indicator sits at the fill's right edge. At full fill it lands on x
						// = Width.
						offScreenG.DrawLine(indicatorPen, fillRect.Right, fillRect.Top, fillRect.Right, fillRect.Bottom);
					}

					//Paint the off-screen bitmap into the rounded rectangle.
					Rectangle roundedRect = new Rectangle(x, y, Width, Height);
					Painting.CopyIntoRoundedRectangle(graphics, roundedRect, // Display graphics
									bitmap, offScreenG, // Off-screen graphics
									this.CornerArcSize, this.FrameThickness, this.BorderColour);
				}
			}
		}
	}
}
