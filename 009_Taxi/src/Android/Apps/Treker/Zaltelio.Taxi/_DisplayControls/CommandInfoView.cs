/*
 * A message box that shows a command row's name as its title and its description as the message
 * text, both untranslated.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using Zaltelio.Taxi.Data.Commands;
    using Zaltelio.UI.Controls;
    using Zaltelio.UI.Drawing;
    using static Zaltelio.UI.Drawing.Painting;

    #region CommandInfoView

    public class CommandInfoView : MessageBox
    {
        #region Instance Variables

        private CommandsDataRow iDataSource;

        #endregion

        #region Properties

        public CommandsDataRow DataSource
        {
            get 
            {
                return iDataSource; 
            }

            set
            {
                // A null value is ignored, so the previous row and its text stay on screen. A new
                // row resets the scroll to the start and forces a repaint.
                if (value != null)
                {
                    iDataSource = value;
                    // The name and description are shown exactly as stored, because translation is
                    // turned off before they are assigned.
                    this.TranslateMessage = false;
                    this.TranslateTitle = false;
                    this.Title = iDataSource.CommandName;
                    this.Message = iDataSource.CommandDescription;
                    this.ScrollStart();
                    this.Invalidate();
                }
            }
        }

        #endregion
        #region Constructors

        public CommandInfoView() 
        {
            iDataSource = null;
        }

        #endregion
    }

    #endregion
}
