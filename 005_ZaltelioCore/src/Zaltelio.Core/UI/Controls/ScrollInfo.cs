using System.Drawing;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Scrolling info for ScrollablePanelControl.
	/// </summary>
	public class ScrollInfo
	{
		private Point iOffset;
		private Size iMaxScrollSize;

		/// <summary>
		/// [Read Only] Scroll required or not.
		/// </summary>
		public bool ScrollRequired
		{
			get
			{
				// True when either axis has any scroll range. MaxScrollSize is never negative, so
				// this means greater than zero.
				if (iMaxScrollSize.Height > 0 || iMaxScrollSize.Width > 0)
					return true;

				return false;
			}
		}

		/// <summary>
		/// [Common] Scrolling offset.
		/// </summary>
		public Point Offset
		{
			set
			{
				iOffset = value;
				// Every write is clamped to 0..MaxScrollSize on both axes.
				ValidateOffset();
			}
			get
			{
				return iOffset;
			}
		}

		/// <summary>
		/// [Common] Maximum scrolling size.
		/// 
		/// Negative values are interpreted as 0.
		/// </summary>
		public Size MaxScrollSize
		{
			set
			{
				iMaxScrollSize = value;

				if (iMaxScrollSize.Width < 0)
					iMaxScrollSize.Width = 0;

				if (iMaxScrollSize.Height < 0)
					iMaxScrollSize.Height = 0;

				// Shrinking the range pulls an existing offset back inside it.
				ValidateOffset();
			}
			get
			{
				return iMaxScrollSize;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ScrollInfo()
		{
			iOffset = new Point(0, 0);
			iMaxScrollSize = new Size(0, 0);
		}

		/// <summary>
		/// Scrolls to the top-left.
		/// </summary>
		public void ScrollStart()
		{
			// No clamp is needed here or in ScrollEnd: both 0 and MaxScrollSize are always within
			// range.
			iOffset.X = 0;
			iOffset.Y = 0;
		}

		/// <summary>
		/// Scrolls to the bottom-right.
		/// </summary>
		public void ScrollEnd()
		{
			iOffset.X = iMaxScrollSize.Width;
			iOffset.Y = iMaxScrollSize.Height;
		}

		/// <summary>
		/// Scrolls up specified pixels.
		/// </summary>
		/// <param name="pixels"></param>
		public void ScrollUp(int pixels)
		{
			iOffset.Y -= pixels;
			ValidateOffset();
		}

		/// <summary>
		/// Scrolls down specified pixels.
		/// </summary>
		/// <param name="pixels"></param>
		public void ScrollDown(int pixels)
		{
			iOffset.Y += pixels;
			ValidateOffset();
		}

		/// <summary>
		/// Scrolls left specified pixels.
		/// </summary>
		/// <param name="pixels"></param>
		public void ScrollLeft(int pixels)
		{
			iOffset.X -= pixels;
			ValidateOffset();
		}

		/// <summary>
		/// Scrolls right specified pixels.
		/// </summary>
		/// <param name="pixels"></param>
		public void ScrollRight(int pixels)
		{
			iOffset.X += pixels;
			ValidateOffset();
		}

		/// <summary>
		/// Example: max (0, 300) with offset (-5, 350) becomes (0, 300).
		/// </summary>
		private void ValidateOffset()
		{
			// X axis
			if (iOffset.X < 0)
				iOffset.X = 0;
			else if (iOffset.X > this.iMaxScrollSize.Width)
				iOffset.X = this.iMaxScrollSize.Width;

			// Y axis
			if (iOffset.Y < 0)
				iOffset.Y = 0;
			else if (iOffset.Y > this.iMaxScrollSize.Height)
				iOffset.Y = this.iMaxScrollSize.Height;
		}
	}
}
