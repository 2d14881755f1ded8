/*
 * Holds the main-menu shortcut rows, each tied to an id, a name and a click handler that opens a
 * screen or starts a command through TaxiDataSource. The rows come from a fixed list and, when a
 * Shortcuts section is found in CommandsMap.txt, are filtered and shown or hidden by it. Each row
 * carries an edited Checked flag and a committed Show flag. Restore copies Show into Checked, Save
 * copies Checked into Show, and Read and Write persist Show by id. Save and Reset raise
 * ShortcutsChanged so listeners can rebuild their view.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CreditCard;
using Zaltelio.Data;
using Zaltelio.UI.Controls;
using System.IO;
using Zaltelio.Parameters;
using Zaltelio.Core.Storage;

namespace Zaltelio.Taxi.Data.Commands
{
	public class ShortcutDataSource : TableDataSource
	{
		public delegate void ShortcutsChangedDelegate();
		public event ShortcutsChangedDelegate ShortcutsChanged;

		public ShortcutDataSource() : base()
		{
			Populate();
		}

		/// <summary>
		/// Discards unsaved edits by putting each row's committed Show value back into Checked.
		/// </summary>
		public void Restore()
		{
			for (int i = 0; i < Count; i++)
			{
				ShortcutDataRow dr = this[i];
				dr.Checked = dr.Show;
			}
		}

		/// <summary>
		/// Commits the edits, then notifies listeners; the event is raised even when no flag
		/// changed.
		/// </summary>
		public void Save()
		{
			for (int i = 0; i < Count; i++)
			{
				ShortcutDataRow dr = this[i];
				dr.Show = dr.Checked;
			}

            if (ShortcutsChanged != null)
            {
                ShortcutsChanged();
            }
		}

		/// <summary>
		/// Rebuilds the rows from the fixed list and CommandsMap.txt, which drops any values
		/// applied by Read, then notifies listeners.
		/// </summary>
		public void Reset()
		{
			Clear();
			Populate();

            if (ShortcutsChanged != null)
            {
                ShortcutsChanged();
            }
		}

		/// <summary>
		/// Expects a version byte followed by id and flag pairs up to the end of the stream; any
		/// version other than 1 is ignored. Only Show is set, so Checked keeps its old value until
		/// Restore runs. Ids with no matching row, such as a row the settings file removed, are
		/// skipped.
		/// </summary>
		public void Read(BinaryReader aReader)
		{
            byte ver = aReader.ReadByte();  // ver
            if (ver == 1)
            {
                while (aReader.BaseStream.Position < aReader.BaseStream.Length)
                {
                    ShortcutId id = (ShortcutId)aReader.ReadByte();
                    bool show = aReader.ReadBoolean();

                    ShortcutDataRow dr = FindById(id);
                    if (dr != null)
                    {
                        dr.Show = show;
                    }
                }
            }
		}

		/// <summary>
		/// Writes version 1, then one id byte and one bool per row in current order; three rows
		/// give 1 + 3 × 2 = 7 bytes.
		/// </summary>
		public void Write(BinaryWriter aWriter)
		{
            aWriter.Write((byte)1);                     // ver

			for (int i = 0; i < Count; i++)
			{
				ShortcutDataRow dr = this[i];
				aWriter.Write((byte)dr.Id);
				aWriter.Write(dr.Show);
			}
		}

        /// <summary>
        /// Hides the base indexer so callers get rows already cast to ShortcutDataRow.
        /// </summary>
        public new ShortcutDataRow this[int pos]
		{
			get { return (ShortcutDataRow)base[pos]; }
		}

		/// <summary>
		/// Adds the fixed rows in menu order; Emergency is left out when HideEmergencyShortcut is
		/// set.
		/// </summary>
		private void Populate()
		{
			Add(new ShortcutDataRow(ShortcutId.Jobs, "MainMenuScreen.JobsButton", "Jobs", new OnButtonClickedDelegate(OnJobsButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Commands, "MainMenuScreen.CommandsButton", "Commands", new OnButtonClickedDelegate(OnCommandsButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Messages, "MainMenuScreen.MessagesButton", "Messages", new OnButtonClickedDelegate(OnMessagesButtonClicked), true));
			Add(new ShortcutDataRow(ShortcutId.Zones, "MainMenuScreen.ZonesButton", "Zones", new OnButtonClickedDelegate(OnZonesButtonClicked), true));
			Add(new ShortcutDataRow(ShortcutId.Map, "MainMenuScreen.MapButton", "Map", new OnButtonClickedDelegate(OnMapButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Navigation, "MainMenuScreen.NavigationButton", "Navigation", new OnButtonClickedDelegate(OnNavigationButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Bids, "MainMenuScreen.BidsButton", "Bids", new OnButtonClickedDelegate(OnBidsButtonClicked), true));
            Add(new ShortcutDataRow(ShortcutId.BreakRequest, "Commands.BreakRequest", "BreakRequest", new OnButtonClickedDelegate(OnBreakReqButtonClicked), true));
            Add(new ShortcutDataRow(ShortcutId.VoiceRequest, "Commands.VoiceRequest", "VoiceRequest", new OnButtonClickedDelegate(OnVoiceReqButtonClicked), true));
            if (!Configuration.Current.Misc.HideEmergencyShortcut)
            {
                Add(new ShortcutDataRow(ShortcutId.Emergency, "Commands.Emergency", "Emergency", new OnButtonClickedDelegate(OnEmergencyButtonClicked), true));
            }
            Add(new ShortcutDataRow(ShortcutId.Status, "Commands.Status", "Status", new OnButtonClickedDelegate(OnStatusButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.NoJob, "Commands.NoJob", "NoJob", new OnButtonClickedDelegate(OnNoJobButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Recover, "Commands.Recover", "Recover", new OnButtonClickedDelegate(OnRecoverButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Outside, "Commands.Outside", "Outside", new OnButtonClickedDelegate(OnOutsideButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.Ringback, "Commands.Ringback", "Ringback", new OnButtonClickedDelegate(OnRingbackButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.PhoneCustomer, "Commands.PhoneCustomer", "PhoneCustomer", new OnButtonClickedDelegate(OnPhoneCustomerClicked), false));
            Add(new ShortcutDataRow(ShortcutId.PickedUp, "Commands.PickedUp", "PickedUp", new OnButtonClickedDelegate(OnPickedUpButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.LoyaltyCard, "Commands.LoyaltyCard", "LoyaltyCard", new OnButtonClickedDelegate(OnLoyaltyCardButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.DocumentNumber, "Commands.DocumentNumber", "DocumentNumber", new OnButtonClickedDelegate(OnDocumentNumberButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.DroppedOff, "Commands.DroppedOff", "DroppedOff", new OnButtonClickedDelegate(OnDroppedOffButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.SoonToClear, "Commands.SoonToClear", "SoonToClear", new OnButtonClickedDelegate(OnSoonToClearButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.Clear, "Commands.Clear", "Clear", new OnButtonClickedDelegate(OnClearButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.Fare, "Commands.Fare", "Fare", new OnButtonClickedDelegate(OnFareButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.CreditCard, "Commands.CreditCard", "CreditCard", new OnButtonClickedDelegate(OnCreditCardButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.ShortBreak, "Commands.ShortBreak", "ShortBreak", new OnButtonClickedDelegate(OnShortBreakButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.LongBreak, "Commands.LongBreak", "LongBreak", new OnButtonClickedDelegate(OnLongBreakButtonClicked), false));
			Add(new ShortcutDataRow(ShortcutId.ZoneEnquiry, "Commands.ZoneEnquiry", "ZoneEnquiry", new OnButtonClickedDelegate(OnZoneEnquiryButtonClicked), false));
            Add(new ShortcutDataRow(ShortcutId.CancelRequests, "Commands.CancelRequests", "CancelRequests", new OnButtonClickedDelegate(OnCancelRequestsClicked), false));

			using (SettingsFile settingsFile = new SettingsFile())
			{
				if (settingsFile.Open("CommandsMap.txt", "Shortcuts"))
				{
					List<ShortcutId> shortcuts = new List<ShortcutId>();
					string str;

					// Reads lines until ReadLine returns an empty string. Each line is split on
					// whitespace into a row name and a state. Only the state "hide" hides the row
					// and any other state shows it, while lines with one token or an unknown name
					// are skipped.
					while ((str = settingsFile.ReadLine()) != string.Empty)
					{
						string[] strArray = str.Split();
						if (strArray.Length > 1)
						{
							ShortcutDataRow sdr = FindByName(strArray[0]);
							if (sdr != null)
							{
								bool enabled = strArray[1] != "hide";
								sdr.Checked = enabled;
								sdr.Show = enabled;
								shortcuts.Add(sdr.Id);
							}
						}
					}

					// When the section was found, every row not named in it is removed. The loop
					// runs backwards so RemoveAt does not shift rows still to be checked.
					if (settingsFile.SectionFound)
					{
						// If shortcut row data exists that is not in the CommandsMap.txt file, 
						// it will be removed, it must exist in the file to be shown
						for (int i = Count - 1; i >= 0; i--)
						{
							ShortcutDataRow sdr = this[i];
							if (sdr == null || !shortcuts.Contains(sdr.Id))
							{
								RemoveAt(i);
							}
						}
					}
				}
				else 
				{
					// If the shortcuts section hasn't been defined, we don't want to show the PhoneCustomer shortcut to users
					for (int i = Count - 1; i >= 0; i--)
					{
						ShortcutDataRow sdr = this[i];
						if (sdr.Id == ShortcutId.PhoneCustomer)
						{
							RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first row with the id, or null when none has it.
		/// </summary>
		private ShortcutDataRow FindById(ShortcutId aId)
		{
			for (int i = 0; i < Count; i++)
			{
				ShortcutDataRow sdr = this[i];
				if (sdr.Id == aId)
				{
					return sdr;
				}
			}

			return null;
		}

		/// <summary>
		/// Compares the exact name text from the settings file, case included, and returns null
		/// when no row matches.
		/// </summary>
		private ShortcutDataRow FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				ShortcutDataRow sdr = this[i];
				if (sdr.Name == aName)
				{
					return sdr;
				}
			}

			return null;
		}

		/// <summary>
		/// Screen shortcuts bring the named window to the front through the window manager.
		/// </summary>
		private void OnJobsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("JobsScreen");
		}

		private void OnCommandsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("CommandsScreen");
		}

		private void OnMessagesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("MessagesScreen");
		}

		private void OnZonesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("ZonesScreen");
		}

		/// <summary>
		/// Map and fare use dedicated TaxiDataSource methods instead of BringToFront.
		/// </summary>
		private void OnMapButtonClicked()
		{
			TaxiDataSource.Current.ShowMapScreen();
		}

		private void OnNavigationButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("NavigateScreen");
		}

		private void OnBidsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("BidsScreen");
		}

        /// <summary>
        /// Most command shortcuts go through ConfirmCommand with false as the second argument.
        /// </summary>
        private void OnBreakReqButtonClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.BreakRequest, false);
        }

        private void OnVoiceReqButtonClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.VoiceRequest, false);
        }

        /// <summary>
        /// Emergency is sent immediately with SendCommand instead of ConfirmCommand.
        /// </summary>
        private void OnEmergencyButtonClicked()
		{
			TaxiDataSource.Current.SendCommand(CommandNumber.Emergency, false);
		}

		private void OnStatusButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.Status, false);
		}

		private void OnNoJobButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.NoJob, false);
		}

		private void OnRecoverButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.Recover, false);
		}

		private void OnOutsideButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.Outside, false);
		}

        private void OnRingbackButtonClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Ringback, false);
        }

        private void OnPhoneCustomerClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.PhoneCustomer, false);
        }

        private void OnPickedUpButtonClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.PickedUp, false);
        }

        /// <summary>
        /// Loyalty card, document number and zone enquiry open their own entry screens through
        /// TaxiDataSource.
        /// </summary>
        private void OnLoyaltyCardButtonClicked()
        {
            TaxiDataSource.Current.DoManualLoyaltyCard();
        }

		private void OnDocumentNumberButtonClicked()
		{
            TaxiDataSource.Current.PopUpDocumentNumberScreen();
		}

		private void OnDroppedOffButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.PassengerDroppedOff, false);
		}

		private void OnSoonToClearButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.SoonToClear, false);
		}

        private void OnClearButtonClicked()
        {
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.Clear, false);
        }

		private void OnFareButtonClicked()
		{
			TaxiDataSource.Current.ShowFareScreen();
		}

		/// <summary>
		/// Opens the card screen for a manual credit swipe.
		/// </summary>
		private void OnCreditCardButtonClicked()
		{
			TaxiDataSource.Current.ShowCreditCardScreen(true, CreditCardDataSource.SwipeType.ManualCredit);
		}

		private void OnShortBreakButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.ShortBreak, false);
		}

		private void OnLongBreakButtonClicked()
		{
			TaxiDataSource.Current.ConfirmCommand(CommandNumber.LongBreak, false);
		}

		private void OnZoneEnquiryButtonClicked()
		{
			TaxiDataSource.Current.PopUpEnquireInZoneScreen();
		}

		/// <summary>
		/// Cancels outstanding requests through the same ConfirmCommand path as the other commands.
		/// </summary>
		private void OnCancelRequestsClicked()
		{
            TaxiDataSource.Current.ConfirmCommand(CommandNumber.CancelRequests, false);
		}
	}
}
