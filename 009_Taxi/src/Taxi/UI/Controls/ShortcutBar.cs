using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Commands;

namespace Zaltelio.Taxi.UI.Controls
{
    //=========================================================================
    ///	<summary>Displays shortcut buttons.</summary>
    public class ShortcutBar : ButtonBar
    {
        private string iScreenName;
 
        //---------------------------------------------------------------------
        private ShortcutBar(string aScreenName)
        {
            iScreenName = aScreenName;
        }
               
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates a ShortcutBar for the given screen name.
        /// </summary>
        /// <param name="aRect">
        /// The rectangle in which the ShortcutBar can be positioned.
        /// This rectangle is updated to exclude the area that the ShortcutBar occupies.
        /// </param>
        /// <param name="aScreenName">
        /// The screen to get the shortcut list for.
        /// </param>
        /// <returns>
        /// A new ShortcutBar, hidden if no shortcuts are configured for the given screen.
        /// </returns>
        public static ShortcutBar CreateShortcutBar(ref Rectangle aRect, string aScreenName)
        {
            ScreenLogistics screen = Device.Current.ScreenLogistics;
            int padding = screen.ControlPadding;
            int buttonCount = 0;

            ScreenSize screenSize = screen.GetScreenSize();
            // Only the 600x480 screen forces 5 buttons per page; otherwise the bar keeps its own
            // ButtonsPerPage.
            if (screenSize == ScreenSize.Size_600x480)
                buttonCount = 5;
                        
            ShortcutBar result = new ShortcutBar(aScreenName);
            result.ButtonSize          = screen.GetGeneralGraphicButtonSize();
            result.VerticalPadding     = padding;
            result.HorizontalPadding   = padding;
            // Height is read after the button size and padding are assigned, and is used to anchor
            // the bar to the bottom of aRect.
            int height                 = result.Height;

            // In portrait the bar sits 5 px below the bottom of aRect.
            int offsetFromBottom = (screen.IsPortrait) ? 5 : 0;
            result.Location = new Point(aRect.Left, aRect.Bottom + offsetFromBottom - height);
            result.Width = aRect.Width;
            if (buttonCount == 0)
                buttonCount = result.ButtonsPerPage;

            result.ButtonsPerPage = buttonCount;

            // Build buttons, but only if we have shortcuts for this screen
            int updatedBottom = result.Update();

            // Remove any unnecessary space
            aRect.Height = updatedBottom - offsetFromBottom - aRect.Top;
            
            return result;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Cycles through the list of shortcuts, building buttons for each one.
        /// </summary>
        /// <returns>
        /// The Bottom location, in screen coords, of this bar after create call.
        /// </returns>
        public int Update()
        {
            bool visible = false;
            // Clearing first means repeated Update calls rebuild the buttons rather than adding to
            // them.
            Clear();

            // Create buttons
            for(int n = 0; n < TaxiDataSource.Current.Shortcuts.Count; n++)
            {
                ShortcutDataRow shortcutDataRow = TaxiDataSource.Current.Shortcuts[n];
                if (shortcutDataRow.Show && shortcutDataRow.IsValidForScreen(iScreenName))
                {
                    // Emergency gets a double-press button with a confirmation theme; all other
                    // shortcuts take a single press.
                    if (shortcutDataRow.Id == ShortcutId.Emergency)
                    {
                        AddDoublePressButton(
                            shortcutDataRow.ButtonTheme,
                            shortcutDataRow.ButtonConfirmationTheme,
                            shortcutDataRow.Handler
                            );
                    }
                    else
                    {
                        AddGraphicButton(
                                shortcutDataRow.ButtonTheme,
                                shortcutDataRow.Handler
                            );
                    }

                    visible = true;
                }
            }

            Visible = visible;

            // If no shortcuts are available, return the bottom of the bar
            // so that it takes up no space.
            if (!visible)
                return Bottom;
            else
            {
                return Top + VerticalPadding;
            }
         }
    }
}
