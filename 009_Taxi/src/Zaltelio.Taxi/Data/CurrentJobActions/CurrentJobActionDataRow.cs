/*
 * Describes one job action shortcut: its translation key, theme, the screens it belongs to as
 * flags, the action and the click handler. Display holds the saved on/off choice, which Save and
 * Restore copy from and back to the row's Checked state. IsValidToShow combines it with the screen
 * flags and per-action settings to decide visibility, and GetTableData supplies the translated
 * name and icon for the table.
 */
using System;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Metrology;
using Zaltelio.Parameters;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Data.CurrentJobActions
{
    public class CurrentJobActionDataRow : TableDataRow
    {
        public string Name
        {
            get { return iName; }
        }

        public JobActionScreen Screen
        {
            get { return iScreen; }
        }

        public CurrentJobAction Action
        {
            get { return iAction; }
        }

        public bool Display
        {
            get { return iDisplay; }
            set { iDisplay = value; }
        }

        public OnButtonClickedDelegate Event
        {
            get { return iEvent; }
        }

        /// <summary>
        /// Theme names are built from iTheme; for example, theme Call gives Shortcut.Call.Button
        /// and Shortcut.CallConfirm.Button.
        /// </summary>
        public string ButtonTheme
        {
            get { return string.Format("Shortcut.{0}.Button", iTheme); }
        }

        public string ButtonConfirmationTheme
        {
            get { return string.Format("Shortcut.{0}Confirm.Button", iTheme); }
        }

        #region Data members

        private string iName;
        private string iTheme;
        private CurrentJobAction iAction;
        private JobActionScreen iScreen;
        private OnButtonClickedDelegate iEvent;
        private bool iDisplay;

        #endregion

        public CurrentJobActionDataRow(string aName, string aTheme, JobActionScreen aScreen, CurrentJobAction aAction, 
            OnButtonClickedDelegate aEvent)
        {
            iName = aName;
            iTheme = aTheme;

            iScreen = aScreen;
            iAction = aAction;
            iEvent = aEvent;
            // Hidden until Display is set, Save copies a checked state, or
            // HideExceptForMultiPickup runs.
            iDisplay = false;
        }

        public void Save()
        {
            iDisplay = Checked;
        }

        public void Restore()
        {
            Checked = iDisplay;
        }

        public void HideExceptForMultiPickup()
        {
            // Keeps only the Multi bit of the screen flags, so the row shows on no other screen,
            // and forces it on.
            iScreen &= JobActionScreen.Multi;
            Checked = true;
            Display = true;
        }

        public bool IsValidToShow(JobActionScreen aScreen, MapPoint aCoordinate, string aPhoneNumber)
        {
            // Checks run in order: the saved choice, then screen overlap, then per-action rules;
            // actions not listed in the switch are shown.
            if (!iDisplay)
            {
                return false;
            }

            // Screens are flags, so any shared bit is enough.
            if ((iScreen & aScreen) == 0)
            {
                return false;
            }

            switch (iAction)
            {
                case CurrentJobAction.Navigate_Pickup:
                case CurrentJobAction.Navigate_Destination:
                    {
                        // Navigation needs a valid map point for its target.
                        return aCoordinate.Valid;
                    }

                case CurrentJobAction.Command_LoyaltyCard:
                    return Configuration.Current.Swipe.UsingLoyaltyCards;

                case CurrentJobAction.Command_CreditCard:
                    return
                        Configuration.Current.Swipe.UsingCreditCards
                        || Configuration.Current.Swipe.UseExternalCardHandler
                        || Configuration.Current.Swipe.LaunchGSoftPaymentApp
                        ;

                case CurrentJobAction.Command_PhoneCustomer:
                    // Hidden only when direct phoning is configured and no number is known.
                    return (!Configuration.Current.Misc.PhoneCustomerDirect || !String.IsNullOrEmpty(aPhoneNumber));
            }
                    
            return true;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection tempRow = new TableDataRowColumnCollection();
            string theme = string.Format("Shortcut.{0}.Icon", iTheme);
            // iName is a translation key, looked up each time the row data is built.
            string name = Locale.Current.Translations[iName];
            
            tempRow.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));
            tempRow.Add(new TableDataRowColumn(theme, TableDataRowColumn.TableDataType.Image));
            
            return tempRow;
        }
    }
}
