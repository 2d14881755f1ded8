/*
 * Describes the look of a single tree row as either selected or normal. The constructor turns a
 * base theme name into an item-level theme key. The background gradient, text colour and
 * expand/collapse images are then looked up through the inherited theme getters under that key.
 */
using System.Drawing;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Theming;

namespace Zaltelio.UI.Controls
{
	public class TreeViewItemTheme : ThemedObject
	{
		#region Public Member Variables
		public GradientColours BackgroundColours
		{
			get 
			{ 
				Color startColour           = GetThemeColour("Background.Start"); 
				Color endColour             = GetThemeColour("Background.End"); 
				// A new gradient is built from the two theme colours on every read.
				GradientColours gradientColours = new GradientColours(startColour, endColour);
				return gradientColours;
			}
		}
		public Color TextColour
		{
			get { return GetThemeColour("Text"); }
		}
		#endregion
		#region Public Member Functions
		public TreeViewItemTheme(string themeName, bool selected)
		{
		    // For example, "TreeView" with selected true becomes "TreeView.Item.Selected".
		    if (selected)
		    {
		        iTheme = themeName + ".Item.Selected";
		    }
		    else
		    {
		        iTheme = themeName + ".Item.Normal";
		    }		    
		}

		public Bitmap GetCollapsedImage(int displayWidth, int displayHeight)
		{
			return GetThemeImage("CollapsedImage", displayWidth, displayHeight);
		}

		public Bitmap GetExpandedImage(int displayWidth, int displayHeight)
		{
			return GetThemeImage("ExpandedImage", displayWidth, displayHeight);
		}
		#endregion
	}
}
