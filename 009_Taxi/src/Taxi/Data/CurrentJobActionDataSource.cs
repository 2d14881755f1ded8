/*
 * Builds and manages the list of actions a driver can trigger for the current job, each row
 * pairing a name, a screen filter, an action code and a handler method. The constructor and Reset
 * both run CreateActions, which adds every candidate row in a fixed order and then lets
 * FilterActions keep, hide or drop rows according to the JobActions section of CommandsMap.txt.
 * ReadSettings and Write move per-action visibility flags through a binary stream, and
 * CheckByAction is where a flag is applied to a row. The handlers forward to
 * TaxiDataSource.Current, and most pass IsJobAction so the callee can tell whether the meter
 * screen is in front.
 */
using Zaltelio.Taxi.Data.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Storage;
using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Data.CurrentJobActions
{
    public class CurrentJobActionDataSource : TableDataSource
    {
        /// <summary>
        /// Building the list here means a new instance already reflects the emergency-shortcut
        /// setting and the commands map as they stand when it is created.
        /// </summary>
        public CurrentJobActionDataSource()
        {
            CreateActions();
        }

        /// <summary>
        /// Reads an Int16 count followed by that many pairs of an action byte and an enabled flag,
        /// the layout Write produces. Each pair goes through CheckByAction, so an action with no
        /// row in the filtered list is read and skipped. Rows are matched by action, so the list
        /// keeps its own order whatever order the stream lists them in.
        /// </summary>
        public void ReadSettings(BinaryReader aReader)
        {
            Int16 count = aReader.ReadInt16();
            for (Int16 i = 0; i < count; i++)
            {
                CurrentJobAction action = (CurrentJobAction) aReader.ReadByte();
                bool enabled = aReader.ReadBoolean();
                CheckByAction(action, enabled);
            }
        }

        public void Write(BinaryWriter aWriter)
        {
            // The count covers every row in the list in its current order, hidden rows included.
            Int16 count = (Int16) Count;
            aWriter.Write(count);
            for (Int16 i = 0; i < count; i++)
            {
                // Each row writes its action as one byte and then its Display flag, so a row
                // hidden by CheckByAction or by the commands map is read back as disabled.
                aWriter.Write((byte)this[i].Action);
                aWriter.Write(this[i].Display);
            }
        }

        /// <summary>
        /// Sets Checked and Display together on every row whose action matches; when nothing
        /// matches, the call changes nothing.
        /// </summary>
        public void CheckByAction(CurrentJobAction aAction, bool aEnabled)
        {
            for (int i = 0; i < Count; i++)
            {
                CurrentJobActionDataRow row = this[i];
                if (row.Action == aAction)
                {
                    row.Checked = aEnabled;
                    row.Display = aEnabled;
                }
            }
        }

        /// <summary>
        /// Save and Restore call each row's own method for every row still in the list, so rows
        /// dropped by FilterActions take no part.
        /// </summary>
        public void Save()
        {
            for (int i = 0; i < Count; i++)
            {
                CurrentJobActionDataRow row = this[i];
                row.Save();
            }
        }

        public void Restore()
        {
            for (int i = 0; i < Count; i++)
            {
                CurrentJobActionDataRow row = this[i];
                row.Restore();
            }
        }

        /// <summary>
        /// Clear drops the current rows and CreateActions adds fresh ones, so the emergency setting
        /// and CommandsMap.txt are read again and any order or flag changes made since construction
        /// are lost. Update runs only after the list is complete and filtered.
        /// </summary>
        public void Reset()
        {
            Clear();
            CreateActions();
            Update();
        }


        /// <summary>
        /// Hides the base indexer to return the typed row; the cast throws if a row of another type
        /// is in the list, and CreateActions only adds CurrentJobActionDataRow objects.
        /// </summary>
        public new CurrentJobActionDataRow this[int pos]
        {
            get
            {
                return (CurrentJobActionDataRow)base[pos];
            }
        }

        /// <summary>
        /// A null selection from the base stays null through the cast.
        /// </summary>
        public new CurrentJobActionDataRow SelectedItem
        {
            get
            {
                return (CurrentJobActionDataRow)base.SelectedItem;
            }
        }

        /// <summary>
        /// The Move methods cast the row the base returns, so callers get the typed row back after
        /// reordering.
        /// </summary>
        public new CurrentJobActionDataRow MoveSelectedTop()
        {
            return (CurrentJobActionDataRow)base.MoveSelectedTop();
        }

        public new CurrentJobActionDataRow MoveSelectedUp()
        {
            return (CurrentJobActionDataRow)base.MoveSelectedUp();
        }

        public new CurrentJobActionDataRow MoveSelectedDown()
        {
            return (CurrentJobActionDataRow)base.MoveSelectedDown();
        }

        public new CurrentJobActionDataRow MoveSelectedBottom()
        {
            return (CurrentJobActionDataRow)base.MoveSelectedBottom();
        }

        /// <summary>
        /// The order of the Add calls sets the default order of the list. FilterActions must run
        /// last because it keeps, hides or removes rows by matching names among those already
        /// added.
        /// </summary>
        private void CreateActions()
        {
            // Main Menu
            Add(new CurrentJobActionDataRow("MainMenuScreen.CommandsButton", "Commands", JobActionScreen.Any, CurrentJobAction.Screen_Commands, ScreenCommands));
            Add(new CurrentJobActionDataRow("Commands.VoiceRequest", "VoiceRequest", JobActionScreen.Any, CurrentJobAction.Command_VoiceRequest, CommandVoiceRequest));
            // The emergency row is only created when the configuration does not hide it, so a
            // commands map line naming it then finds nothing to match.
            if (!Zaltelio.Parameters.Configuration.Current.Misc.HideEmergencyShortcut)
            {
                Add(new CurrentJobActionDataRow("Commands.Emergency", "Emergency", JobActionScreen.Any, CurrentJobAction.Command_Emergency, CommandEmergency));
            }
            Add(new CurrentJobActionDataRow("MainMenuScreen.ZonesButton", "Zones", JobActionScreen.DestinationAny, CurrentJobAction.Screen_Zones, ScreenZones));
            Add(new CurrentJobActionDataRow("MainMenuScreen.NavigationButton", "Navigation", JobActionScreen.Any, CurrentJobAction.Screen_Navigation, ScreenNavigation));

            // Navigation
            Add(new CurrentJobActionDataRow("JobAction.NavPickup", "NavigatePickup", JobActionScreen.PickupAnyViaMulti, CurrentJobAction.Navigate_Pickup, NavigatePickup));
            Add(new CurrentJobActionDataRow("Commands.NoJob", "NoJob", JobActionScreen.PickupAny, CurrentJobAction.Command_NoJob, CommandNoJob));
            Add(new CurrentJobActionDataRow("Commands.Recover", "Recover", JobActionScreen.PickupAny, CurrentJobAction.Command_Recover, CommandRecover));
            Add(new CurrentJobActionDataRow("Commands.Outside", "Outside", JobActionScreen.PickupAny, CurrentJobAction.Command_Outside, CommandOutside));
            Add(new CurrentJobActionDataRow("Commands.Ringback", "Ringback", JobActionScreen.PickupAny, CurrentJobAction.Command_Ringback, CommandRingback));
            Add(new CurrentJobActionDataRow("Commands.PhoneCustomer", "PhoneCustomer", JobActionScreen.PickupAny, CurrentJobAction.Command_PhoneCustomer, CommandPhoneCustomer));
            Add(new CurrentJobActionDataRow("Commands.PickedUp", "PickedUp", JobActionScreen.PickupViaMeter, CurrentJobAction.Command_PickedUp, CommandPickedUp));
            Add(new CurrentJobActionDataRow("Commands.LoyaltyCard", "LoyaltyCard", JobActionScreen.PickupAny, CurrentJobAction.Command_LoyaltyCard, CommandLoyaltyCard));

            // Clear
            Add(new CurrentJobActionDataRow("JobAction.NavDestination", "NavigateDestination", JobActionScreen.DestinationAny, CurrentJobAction.Navigate_Destination, NavigateDestination));
            // Several clear-stage actions open pop-up screens through TaxiDataSource instead of
            // sending a command number.
            Add(new CurrentJobActionDataRow("JobAction.SelectDestination", "SelectDestination", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_SelectDestination, CommandSelectDestination));
            Add(new CurrentJobActionDataRow("Commands.Plot", "Plot", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_Plot, CommandPlot));
            Add(new CurrentJobActionDataRow("Commands.DocumentNumber", "DocumentNumber", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_DocumentNumber, CommandDocumentNumber));
            Add(new CurrentJobActionDataRow("Commands.DroppedOff", "DroppedOff", JobActionScreen.DestinationMultiMeter, CurrentJobAction.Command_PassengerDroppedOff, CommandDroppedOff));       // multi-pickup
            Add(new CurrentJobActionDataRow("Commands.SoonToClear", "SoonToClear", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_SoonToClear, CommandSoonToClear));
            Add(new CurrentJobActionDataRow("Commands.Clear", "Clear", JobActionScreen.DestinationAny, CurrentJobAction.Command_Clear, CommandClear));
            Add(new CurrentJobActionDataRow("Commands.Fare", "Fare", JobActionScreen.DestinationAny, CurrentJobAction.Command_Fare, CommandFare));
            Add(new CurrentJobActionDataRow("Commands.CreditCard", "CreditCard", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_CreditCard, CommandCreditCard));
            Add(new CurrentJobActionDataRow("Commands.ShortBreak", "ShortBreak", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_ShortBreak, CommandShortBreak));
            Add(new CurrentJobActionDataRow("Commands.LongBreak", "LongBreak", JobActionScreen.DestinationAnyMeter, CurrentJobAction.Command_LongBreak, CommandLongBreak));

            // Advanced Dispatch
            Add(new CurrentJobActionDataRow("Commands.CancelRequests", "CancelRequests", JobActionScreen.Any, CurrentJobAction.Command_CancelRequests, CommandCancelRequests));

            FilterActions();
        }

        /// <summary>
        /// With a commands map present the file acts as an allow-list. A line such as "Zones hide"
        /// matches MainMenuScreen.ZonesButton through FindByName and leaves it in the list
        /// unchecked and not displayed, while "Clear show", or any second word other than hide,
        /// makes Commands.Clear visible. Rows the file does not name are dealt with in the pass
        /// after the read loop.
        /// </summary>
        private void FilterActions()
        {
            using (SettingsFile file = new SettingsFile())
            {
                if (file.Open("CommandsMap.txt", "JobActions"))
                {
                    List<CurrentJobAction> written = new List<CurrentJobAction>();
                    string line;
                    while ((line = file.ReadLine()) != string.Empty)
                    {
                        // Split with no arguments splits on whitespace, so a line with only a name
                        // is ignored and any words after the second are unused.
                        string[] split = line.Split();
                        if (split.Length >= 2)
                        {
                            CurrentJobActionDataRow row = FindByName(split[0]);
                            if (row != null)
                            {
                                bool visible = (split[1] != "hide");
                                row.Checked = visible;
                                row.Display = visible;
                                // Recording the action, not the row, lets the removal pass below
                                // tell which rows the file named.
                                written.Add(row.Action);
                            }
                        }
                    }
                    // Walking backwards keeps the indices of rows not yet visited valid after
                    // RemoveAt. Rows the file never named are removed, except picked-up and
                    // dropped-off, which stay in the list in their restricted form.
                    for (int i = Count - 1; i >= 0; i--)
                    {
                        CurrentJobActionDataRow row = this[i];
                        if (!written.Contains(row.Action))
                        {
                            switch (row.Action)
                            {
                                case CurrentJobAction.Command_PickedUp:
                                case CurrentJobAction.Command_PassengerDroppedOff:
                                    row.HideExceptForMultiPickup();    // always allowed to add pick up/drop off to a shared job
                                    break;
                                default:
                                    RemoveAt(i);
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // If no commands map has been sent, remove ones that rely on this for their command number
                    for (int i = Count - 1; i >= 0; i--)
                    {
                        CurrentJobActionDataRow row = this[i];
                        // Only the phone-customer row is removed in this case; every other row
                        // keeps the visibility it was created with.
                        if (row.Action == CurrentJobAction.Command_PhoneCustomer)
                        {
                            RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches a commands map name against the three naming forms CreateActions uses, so
        /// "NoJob" finds Commands.NoJob and "Navigation" finds MainMenuScreen.NavigationButton. The
        /// first match in list order wins, and null comes back when none matches.
        /// </summary>
        private CurrentJobActionDataRow FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                CurrentJobActionDataRow row = this[i];
                if (row != null)
                {
                    if (row.Name == "JobAction." + aName || row.Name == "Commands." + aName || row.Name == "MainMenuScreen." + aName + "Button")
                    {
                        return row;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The result is passed as the second argument of each ConfirmCommand and SendCommand call
        /// below.
        /// </summary>
        private bool IsJobAction()
        {
            // True if this is run from a job action, as oppose to a main menu button. At the moment, only one difference:
            // Job actions are in meter so don't need to ask for confirmation before going into meter.

            return (TaxiDataSource.Current.WindowManager.FrontScreenName != "MeterScreen");
        }

        /// <summary>
        /// Each handler is bound to its row in CreateActions and works on whatever
        /// TaxiDataSource.Current is when the action is invoked.
        /// </summary>
        private void ScreenCommands()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("CommandsScreen");
        }
        private void CommandVoiceRequest()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.VoiceRequest, IsJobAction());
        }
        /// <summary>
        /// This is the only handler that goes through SendCommand instead of ConfirmCommand.
        /// </summary>
        private void CommandEmergency()
        {
            TaxiDataSource.Current.SendCommand(CommandNumber.Emergency, IsJobAction());
        }
        private void ScreenNavigation()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("NavigateScreen");
        }
        private void NavigatePickup()
        {
            TaxiDataSource.Current.NavigateSelectedJobPickup();
        }
        private void CommandNoJob()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.NoJob, IsJobAction());
        }
        private void CommandOutside()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Outside, IsJobAction());
        }
        private void CommandRingback()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Ringback, IsJobAction());
        }
        private void CommandPhoneCustomer()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.PhoneCustomer, IsJobAction());
        }
        private void CommandPickedUp()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.PickedUp, IsJobAction());
        }
        private void NavigateDestination()
        {
            TaxiDataSource.Current.NavigateSelectedJobDestination();
        }
        private void ScreenZones()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("ZonesScreen");
        }
        private void CommandSelectDestination()
        {
            TaxiDataSource.Current.PopUpSelectDestinationScreen(false);
        }
        private void CommandPlot()
        {
            TaxiDataSource.Current.PopUpPlotInZoneScreen();
        }
        private void CommandDocumentNumber()
        {
            TaxiDataSource.Current.PopUpDocumentNumberScreen();
        }
        private void CommandSoonToClear()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.SoonToClear, IsJobAction());
        }
        private void CommandClear()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Clear, IsJobAction());
        }
        private void CommandFare()
        {
            TaxiDataSource.Current.ShowFareScreen();
        }
        private void CommandCreditCard()
        {
            TaxiDataSource.Current.ShowCreditCardScreen(true, CreditCard.CreditCardDataSource.SwipeType.ManualCredit);
        }
        private void CommandLoyaltyCard()
        {
            TaxiDataSource.Current.DoManualLoyaltyCard();
        }
        private void CommandRecover()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Recover, IsJobAction());
        }
        private void CommandDroppedOff()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.PassengerDroppedOff, IsJobAction());
        }
        private void CommandShortBreak()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.ShortBreak, IsJobAction());
        }
        private void CommandLongBreak()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.LongBreak, IsJobAction());
        }
        private void CommandCancelRequests()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.CancelRequests, IsJobAction());
        }
    }
}
