/*
 * A message box that shows a flight row's title text and info text, both built by the row itself.
 * The text is rebuilt when the row is assigned and when the locale changes.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using Zaltelio.Data;
    using Zaltelio.Devices;
    using Zaltelio.Taxi.Data.AirportInformation;
    using Zaltelio.UI.Controls;
    using static Zaltelio.UI.Drawing.Painting;

    #region FlightDetailsView

    public class FlightDetailsView : MessageBox
    {
        #region Instance Variables

        private FlightDataRow iDataSource;

        #endregion
        #region Properties

        public FlightDataRow DataSource
        {
            get 
            { 
                return iDataSource;
            }
            
            set 
            { 
                // A null row is stored, but SetMessage then leaves the title and message that were
                // already shown.
                iDataSource = value;

                SetMessage();
                Invalidate();
            }
        }

        #endregion
        #region Constructors

        public FlightDetailsView(ScreenLogistics aScreen)
        {
            iDataSource = null;

            FrameThickness = 1;
            FillCentre = true;
            HeaderMargin = 5;
            TitleAlignment = Alignment.Centre;
        }

        #endregion

        /// <summary>
		/// This method gets the text from the data source and puts it into the view.
		/// </summary>
        private void SetMessage()
		{
            // Translation is turned off because the title and message are already finished text
            // from the row, not lookup keys.
            TranslateTitle = false;
            TranslateMessage = false;

            if (iDataSource != null)
            {
                Title = iDataSource.BuildFlightTitleText();
                Message = iDataSource.BuildFlightInfoText();
                ScrollStart();
            }
		}

        /// <summary>
        /// Because the text is rebuilt here, a locale change refreshes it from the row's build
        /// methods as well as the base handling.
        /// </summary>
        protected override void OnLocaleChanged()
        {
            base.OnLocaleChanged();
            SetMessage();
        }
    }

    #endregion
}
