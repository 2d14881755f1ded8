using System;
using System.Drawing;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Events;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Defines a control that indicates that processing is taking place and the user must wait for the process to complete.
	/// </summary>
	public class WaitControl : Control
	{
		#region Public Member Variables
		
		public int ChangeTime
		{
			set
			{
				//	N/A
			}
		}

		public int ImageSpacing
		{
			get { return iImageSpacing; }
			set
			{
				iImageSpacing				= value;
				CalculateLayout();
			}
		}
		#endregion

		#region Public Member Functions
		/// <summary>
		/// WaitControl Constructor.
		/// </summary>
		public WaitControl()
		{
			iTheme							= "WaitControl";
			iImageSpacing					= 10;
			iLeftOffset						= 0;
			iCurrentHighlight				= 0;
			iItemCount						= 0;
			iGoingLeft						= true;
			// The animation steps every 250 ms once Start enables the timer.
			iChangeTimer				    = OpSystem.Current.CreateUiTimer(OnChangeTimerTick, 250);
            
			CalculateLayout();
		}

		/// <summary>
		/// Start the wait animation.
		/// </summary>
		public void Start()
		{
		    // Resets the highlight to the first image before the timer starts moving it.
		    HighlightChange(0); 
			iChangeTimer.Enabled			= true;
		}

		/// <summary>
		/// Stop the wait animation.
		/// </summary>
		public void Stop()
		{
			iChangeTimer.Enabled			= false;
            // NoHighlight is beyond any image index, so after the old highlight is redrawn, no
            // image matches it in OnPaint.
            HighlightChange(NoHighlight);
		}
		#endregion

		#region Private Member Functions
		/// <summary>
		/// Calculate the layout for the Wait Control.
		/// 
		/// 1.	Get the normal and highlighted images from the theme.
		/// 2.	Work out the space taken up by each image, including the set spacing between images.
		/// </summary>
		private void CalculateLayout()
		{
            // Nothing is recalculated while layout is suspended. OnLayoutResumed runs this again.
            if (!LayoutSuspended)
            {
                iItemCount = 0;
                iLeftOffset = 0;

                iNormalImage = GetThemeImage("Normal");
                iHighlightImage = GetThemeImage("Highlight");

                iLargestImageSize = GetLargestImageSize();
                // With no images, the item count stays 0 and nothing is drawn.
                if (iLargestImageSize.Width > 0 && iLargestImageSize.Height > 0)
                {
                    // The count of images that fit, with spacing between them but not after the
                    // last. Width 200, spacing 10 and image width 30 give 210/40 = 5 images,
                    // taking 5*30 + 4*10 = 190 pixels. The spare 10 pixels give a left offset of 5
                    // to centre them.
                    iItemCount = ((Width + iImageSpacing) / (iLargestImageSize.Width + iImageSpacing));
                    int widthTaken = (iItemCount * iLargestImageSize.Width) + ((iItemCount - 1) * iImageSpacing);
                    int widthRemaining = Width - widthTaken;
                    if (widthRemaining > 0)
                    {
                        iLeftOffset = widthRemaining / 2;
                    }
                }
            }
		}

		/// <summary>
		/// Get the Size of the largest image.
		/// </summary>
		/// <returns>Size of the largest image. If no images are present the returned size is 0x0.</returns>
		private Size GetLargestImageSize()
		{
			int maxWidth					= 0;
			int maxHeight					= 0;

			if( iNormalImage != null )
			{
				maxWidth					= iNormalImage.Width;
				maxHeight					= iNormalImage.Height;
			}
			if( iHighlightImage != null )
			{
				maxWidth					= Math.Max(iHighlightImage.Width, maxWidth);
				maxHeight					= Math.Max(iHighlightImage.Height, maxHeight);
			}

			Size size						= new Size(maxWidth, maxHeight);
			return size;
		}

        /// <summary>
		/// Change the highlight to another item.
		/// </summary>
		/// <param name="aNewHighlight"></param>
		private void HighlightChange(int aNewHighlight)
		{
			if( iCurrentHighlight != aNewHighlight )
			{
                int lowerBound = Math.Min(iCurrentHighlight, aNewHighlight);
                int upperBound = Math.Max(iCurrentHighlight, aNewHighlight);

                // An index past the last image, such as NoHighlight, is not drawn. The redraw then
                // covers only the lower index's cell.
                if (upperBound >= iItemCount)
                {
                    upperBound = lowerBound;
                }

                Rectangle currentHighlightRect;
                currentHighlightRect = new Rectangle();
                // The refresh area spans from the lower to the upper cell, covering both the old
                // and the new highlight in one repaint.
                currentHighlightRect.X = iLeftOffset + (lowerBound * (iLargestImageSize.Width + iImageSpacing));
                currentHighlightRect.Y = 0;
                currentHighlightRect.Width = (iLeftOffset + (upperBound * (iLargestImageSize.Width + iImageSpacing)) + iLargestImageSize.Width) - currentHighlightRect.X;
                currentHighlightRect.Height = iLargestImageSize.Height;

                iCurrentHighlight = aNewHighlight;

                RefreshRect(currentHighlightRect);
			}
		}

		#endregion

        #region Overrides
	    /// <summary>
        /// Perform layout when view resumed.
	    /// </summary>
        protected override void OnLayoutResumed()
	    {
		    base.OnLayoutResumed();
		    CalculateLayout();
	    }

        /// <summary>
        /// Perform layout calculations when resized.
        /// </summary>
        /// <param name="newSize"></param>
        /// <param name="oldSize"></param>
        protected override void OnResized(Size newSize, Size oldSize)
        {
            base.OnResized(newSize, oldSize);
            CalculateLayout();
        }

        /// <summary>
        /// Perform layout calculations when the theme changes.
        /// </summary>
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            CalculateLayout();
        }

        /// <summary>
		/// Responds to the OnPaint event. By default, draws a solid background with rounded corners and texture overlay.
		/// </summary>
		/// <param name="graphics">The graphics buffer to draw to when the background is to be repainted.</param>
		/// <param name="x">The X co-ordinate in graphics to draw the background to for 0 within this control.</param>
		/// <param name="y">The Y co-ordinate in graphics to draw the background to for 0 within this control.</param>
		protected override void OnPaint(Graphics graphics, int x, int y)
		{	    
			base.OnPaint(graphics, x, y);
			
			for (int idx = 0; idx < iItemCount; ++ idx)
			{	// Loop to draw all the images and take into account any highlight.
                Bitmap imageToDraw          = null;
				if (idx == iCurrentHighlight)
				{	// Image should be highlighted.
					imageToDraw	            = iHighlightImage;
				}
				else
				{
					imageToDraw	            = iNormalImage;
				}
                
                // A missing theme image leaves its cell blank but keeps its slot in the spacing.
                if (imageToDraw == null)
                {
                    continue;
                }

                //  Center the health/highlight in their designated area
                int center = (iLargestImageSize.Width - imageToDraw.Width) / 2;
                
				Rectangle drawRect;
                drawRect                    = new Rectangle();
                drawRect.X                  = x + (iLeftOffset + (idx * (iLargestImageSize.Width + iImageSpacing)) + center);
                drawRect.Y                  = y + ((iLargestImageSize.Height - imageToDraw.Height) / 2);
                drawRect.Width              = imageToDraw.Width;
                drawRect.Height             = imageToDraw.Height;

				Painting.TransparentBlt(graphics, imageToDraw, drawRect, Painting.TransparentColour);
			}
		}
		#endregion

        private void OnChangeTimerTick(Object aSender, EventArgs aArgs)
		{
		    // With one image or none, there is nothing to move between.
		    if (iItemCount > 1)
		    {
		        int newHighlight            = iCurrentHighlight;
		        // The highlight bounces between the ends. While iGoingLeft is set, the index rises
		        // until the last image, then reverses. For 4 images the order is
		        // 0,1,2,3,2,1,0,1,...
		        if (iGoingLeft)
		        {
		            if (newHighlight >= iItemCount - 1)
		            {
		                iGoingLeft          = false;
		                --newHighlight;
		            }
		            else
		            {
		                ++newHighlight;
		            }
		        }
		        else
		        {
		            if (newHighlight <= 0)
		            {
		                iGoingLeft          = true;
		                ++newHighlight;
		            }
                    else
		            {
		                --newHighlight;
		            }		            
		        }
		        HighlightChange(newHighlight);
		    }
		}
		#region Private Member Variables
        private int iImageSpacing;
        private OperatingSystems.ZaltelioTimer iChangeTimer;
        private Bitmap iHighlightImage;
		private Bitmap iNormalImage;
		private Size iLargestImageSize;

		private int iLeftOffset;
		private int iCurrentHighlight;
		private int iItemCount;
		private bool iGoingLeft;

        /// <summary>
        /// int.MaxValue, chosen to always be outside the range of image indices.
        /// </summary>
        private const int NoHighlight = 0x7FFFFFFF;
		#endregion
	}
}
