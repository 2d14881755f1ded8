using System.Drawing;
using System.Collections.Generic;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Theming;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Defines the colours for List View items
    /// </summary>
	public class ListViewItemColours
	{
		private GradientColours iBackgroundColours;
		private Color iTextColour;
		
		public GradientColours BackgroundColours { get { return iBackgroundColours; } }
		public Color TextColour { get { return iTextColour; } }
		
		/// <summary>
		/// Keys are built from the theme name, for example "ListView.Item.Selected.Text" and
		/// "ListView.Item.Selected.Background.Start". Colours are read once, here. A new instance
		/// is built for every painted row, so theme changes appear on the next paint.
		/// </summary>
		public ListViewItemColours(string aThemeName, bool aReverseBkgColours)
		{
			// this is the colour of the text inside the item, regardless of whether the item is selected or alt
			string textKey = aThemeName + ".Text";
			// this is the start colour of the gradient background of the item
			string bkgStartKey = aThemeName + ".Background.Start";
			// this is the end colour of the gradient background of the item
			string bkgEndKey = aThemeName + ".Background.End";

            // the start colour of the items gradient background
			Color bkgStart = Theme.Current.GetColour(bkgStartKey);
			// the end colour of the item gradient background 
			Color bkgEnd = Theme.Current.GetColour(bkgEndKey);
			
			// the item text colour
			this.iTextColour = Theme.Current.GetColour(textKey);
			
			// check if we should revers the colours
			if (aReverseBkgColours == true)
			{
				// Reversing swaps only the background gradient ends; the text colour stays the
				// same.
				this.iBackgroundColours = new GradientColours(bkgEnd, bkgStart);
			}
			else
			{
				this.iBackgroundColours = new GradientColours(bkgStart, bkgEnd);
			}
		}
	}    
}
