using System.Drawing;
using Zaltelio.Data;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Theming;
using Zaltelio.UI.Imaging;
using Zaltelio.Devices;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A list view with checkboxes and multiple selection
    /// </summary>
    public class CheckListView : ListView
    {
        public CheckListView()
        {
            // The base ListView constructor has already run and set the theme to "ListView". It is
            // replaced here, before CalculateListXOffsetAndSize, because that method fetches the
            // check box images from the theme.
            iTheme = "CheckListView";

            CalculateListXOffsetAndSize();
        }

        /// <summary>
        /// Works out how far to indent list rows to fit checkboxes in
        /// </summary>
        private void CalculateListXOffsetAndSize()
        {
            Bitmap checkIcon = GetCheckBoxImage(true);
            // Both images are requested at the same ListIconSize square, so measuring the checked
            // one sizes either. For example, a 16 px icon gives a 32 px indent and a minimum row
            // height of 24 (16 * 1.5, truncated).
            if (checkIcon != null)
            {
                // the size of the row indent depends on the size of the check box images
                RowDataXOffset = checkIcon.Width * 2;
                // leave some space above and below the check box
                MinimumRowHeight = (int)(checkIcon.Height * 1.5);
            }
            else
            {
                // Without an image, no indent is reserved. A zero minimum lets RowHeight fall back
                // to the font-based item height.
                RowDataXOffset = 0;
                MinimumRowHeight = 0;
            }
        }
        
        /// <summary>
        /// Paints a checkbox based on the Data
        /// </summary>
        /// <param name="aGraphics">graphics context to draw on</param>
        /// <param name="aItemRect">pixel regsion covering the list item its self</param>
        /// <param name="aChecked">whether the item is checked</param>
        private void PaintListViewCheckBox(Graphics aGraphics, Rectangle aItemRect, bool aChecked)
        {
            Bitmap image = GetCheckBoxImage(aChecked);
            if (image != null)
            {
                Rectangle imageRect = new Rectangle();
                
                //position the image half the RowDataXOffset to the right of the left item border, centered vertically
                imageRect.X = aItemRect.X + ((RowDataXOffset / 2) - (image.Width/2));
                // With a 32 px indent and a 16 px icon, X is the item's left edge + 8. Vertical
                // centring uses RowHeight, which is also the height GetItemRect gives every item.
                imageRect.Y = aItemRect.Y + ((RowHeight/2) - (image.Height/2));
                imageRect.Width = image.Width;
                imageRect.Height = image.Height;
                
                Painting.TransparentBlt(aGraphics, image, imageRect, Painting.TransparentColour);
            }
        }
        
        /// <summary>
        /// Returns the checkbox image based on DPI and checked status
        /// </summary>
        private Bitmap GetCheckBoxImage(bool aChecked)
        {
        	// The icon size comes from the device, so the indent and row height scale with the
        	// screen.
        	int iconSize = Device.Current.ScreenLogistics.ListIconSize;
        	
            string imageKey = aChecked ? "CheckedImage" : "UncheckedImage";
			return GetThemeImage(imageKey, iconSize, iconSize);
        }
        
        public override string Theme
        {
            get { return base.Theme; }
            // A new theme can supply check images of a different size, so the indent and minimum
            // height are recomputed after the base setter stores the name.
            set { base.Theme = value; CalculateListXOffsetAndSize(); }
        }

        /// <summary>
        /// Selected is always passed as false here, because SelectItem below calls CheckItem and
        /// never changes the selection.
        /// </summary>
        protected override void PaintListRow(Graphics aGraphics, Rectangle aItemRect, bool aSelected, bool aAlternate, TableDataRow aRow, int aListPos)
        {
            // checklistview only knows about checked and unchecked, the colours don't include the selected scheme of the ListView
			ListViewItemColours colours = GetListViewItemColours(false, aAlternate, aListPos);
			// Layers are drawn back to front: background, then check box, then row data.
			PaintListRowBackground(aGraphics, aItemRect, colours);
            PaintListViewCheckBox(aGraphics, aItemRect, aRow.Checked);
            PaintListRowData(aGraphics, aItemRect, colours, aRow);
        }

        /// <summary>
        /// Unlike the base class, this neither deselects the previous item nor raises
        /// SelectionChanged. Only the tapped item is redrawn.
        /// </summary>
        protected override void SelectItem(int itemPos)
        {
            // inform the item that its status has changed
            iDataSource.CheckItem(itemPos);
            
            // another method of indicating where an item is is by scrolling the list to the selected item
            // this does invalidate on its own but if no scrolling is required we are responsible for redrawing
            if (ScrollForSelectedItem(itemPos) == false)
            {
                InvalidateItem(itemPos);
            }
        }
    }
}
