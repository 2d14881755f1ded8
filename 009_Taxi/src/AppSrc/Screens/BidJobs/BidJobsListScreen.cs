/*
 * Shows the bid job list held by the shared taxi data source in a one-column popup, and sends the
 * driver's choice when OK is pressed. Each time the screen is entered, the list is bound to that
 * data source and made its only registered interface, and the column heading is taken from the
 * data. When the popup is brought to front, the window title also comes from the list. OK closes
 * the popup only when the data source accepts the response.
 */
using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class BidJobsListScreen : BaseListPopup
    {
        public BidJobsListScreen() 
            : base( "BidJobsListScreen",
                    "BidJobsListScreen.Title" ) 
        { 
            BaseInitialise( ); 
        }
        
        #region Overrides - Window events
        public override void OnBroughtToFront( )
        {
            base.OnBroughtToFront( ); 
            TaxiDataSource.Current.WindowManager.SetWindowTitle( TaxiDataSource.Current.BidJobList.ScreenTitle, false );
        }
        
        public override void OnEnterScreen( )
        {
            base.OnEnterScreen( );
            iList.DataSource = TaxiDataSource.Current.BidJobList;
            // All earlier interfaces are dropped first, so this list view is the only one
            // registered and updated, however many times the screen is entered.
            TaxiDataSource.Current.BidJobList.UnregisterAllInterfaces( );
            TaxiDataSource.Current.BidJobList.RegisterInterface( iList );
            iList.Header.Columns[0].Text = TaxiDataSource.Current.BidJobList.ListHeading;
        }
        #endregion
        
        protected override ListView CreateList( )
        {
            ListView lList = new ListView( );
            lList.Header.Columns.Add( string.Empty, 100, Alignment.Left, false );
            return lList;
        }

        protected override void OkClicked( )
        {
            // A false result leaves the popup open, so the driver can pick again and press OK once
            // more.
            bool lValidResponse = TaxiDataSource.Current.SendBidJobListResponse( );
            //Only close the screen down if a ticket has been selected to bid for
            if ( lValidResponse )
            {
                base.OkClicked( );
            }
        }
    }
}
