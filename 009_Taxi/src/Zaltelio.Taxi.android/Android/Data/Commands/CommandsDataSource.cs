#if ANDROID
using System;
using System.Collections.Generic;
using System.IO;

using Zaltelio.Data;
using Zaltelio.Core;
using Zaltelio.Core.Storage;
using Zaltelio.Parameters;
using Zaltelio.Taxi;

namespace Zaltelio.Taxi.Data.Commands
{
    public class CommandsDataSource : TableDataSource
    {
        private const byte KOrderNone = 255;

        private List<CommandsDataRow> iCommands = new List<CommandsDataRow>();

        /// <summary>
        /// Constructor. Creates list from scratch.
        /// </summary>
	    public CommandsDataSource()
            : base()
	    {
            CreateCommands();

            Sort();
        }

        /// <summary>
        /// Constructor. Creates list from configfile.
        /// </summary>
        /// <param name="aReader"></param>
	    public CommandsDataSource(BinaryReader aReader)
            : base()
	    {
            // Create all possible commands.
            CreateCommands();
            
            // Restore the order from the ConfigFile.
            short commandCount = aReader.ReadInt16();
            for (int i = 0; i < commandCount; i++)
            {
                CommandsDataRow row = new CommandsDataRow(aReader);
                this.SetCommandOrder(row.UntranslatedCommandName, row.OrderPosition);
            }

            Sort();
        }

        /// <summary>
        /// Writes the data source state into a binary stream.
        /// </summary>
        /// <param name="aWriter"></param>
        public void Write(BinaryWriter aWriter)
        {
            short commandCount = (short)this.Count;
            aWriter.Write(commandCount);
            for (short i = 0; i < commandCount; i++)
            {
                this[i].Write(aWriter);
            }
        }

        /// <summary>
        /// Restore the order from the ConfigFile.
        /// </summary>
        /// <param name="aCommandName">aOrderPos</param>
        public void SetCommandOrder(string aCommandName, byte aOrderPos)
        {
            for (int i = 0; i < this.Count; i++)
            {
                Zaltelio.Data.TableDataRow dataRow = this[i];

                if (dataRow != null)
                {
                    CommandsDataRow commandRow = dataRow as CommandsDataRow;

                    if (commandRow != null && commandRow.UntranslatedCommandName == aCommandName)
                    {
                        commandRow.OrderPosition = aOrderPos;
                    }
                }
            }
        }

        public void MoveSelectedCommandOrderTop()
        {
            int projectedPos = this.GetSelectedItemPos();
            if(projectedPos > 0)
            {
                this.MoveCommand(projectedPos, 0);
            }
        }
        
        public void MoveSelectedCommandOrderUp()
        {
            int projectedPos = this.GetSelectedItemPos();
            if(projectedPos > 0)
            {
                this.MoveCommand(projectedPos, (projectedPos - 1));
            }
        }

        public void MoveSelectedCommandOrderDown()
        {
            int projectedPos = this.GetSelectedItemPos();
            if (0 <= projectedPos && projectedPos < (this.Count - 1))
            {
                this.MoveCommand(projectedPos, (projectedPos + 1));
            }
        }

        public void MoveSelectedCommandOrderBottom()
        {
            int projectedPos = this.GetSelectedItemPos();
            if (0 <= projectedPos && projectedPos < (this.Count - 1))
            {
                this.MoveCommand(projectedPos, (this.Count - 1));
            }
        }

        public void RestoreOrder()
        {
            this.Sort();
        }

        /// <summary>
        /// Stores the current order.
        /// </summary>
        public void StoreCurrentOrder()
        {
            for (int i = 0; i < this.Count; i++)
            {
                CommandsDataRow row = this[i] as CommandsDataRow;
                if (row != null)
                {
                    row.OrderPosition = (byte)i;
                }

            }
        }

        /// <summary>
        /// Resets this table to it's original form.
        /// </summary>
        public void ResetOrder()
        {
            CreateCommands();

            this.Sort();
            this.ScrollToSelected(false);
        }

        /// <summary>
        /// Gets the translated command string for a command number and null if not found.
        /// </summary>
        /// <param name="aNumber"></param>
        /// <returns></returns>
        public string GetTranslatedCommandName(CommandNumber aNumber)
        {
            for (int i = 0; i < iCommands.Count; i++)
            {
                CommandsDataRow row = iCommands[i];
                if (row.CommandNumber == aNumber)
                {
                    return row.CommandName;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if category that this command being sent against is "Send Immediately". Otherwise returns false.
        /// </summary>
        /// <param name="aNumber">The command number to send.</param>
        /// <returns></returns>
        public bool CanSendImmediately(CommandNumber aNumber)
        {
            for (int i = 0; i < iCommands.Count; i++)
            {
                CommandsDataRow row = iCommands[i];
                if (row.CommandNumber == aNumber)
                {
                    return row.SendImmediately;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves a command.
        /// </summary>
        /// <param name="aOldPos"></param>
        /// <param name="aNewPos"></param>
        private void MoveCommand(int aOldPos, int aNewPos)
        {
            CommandsDataRow commandItem = this[aOldPos];
            if (commandItem != null)
            {
                this.RemoveAt(aOldPos);
                this.Insert(aNewPos, commandItem);
                this.ScrolledItem(aNewPos, null, -1, null);
            }
        }

        /// <summary>
        /// Creates all possible commands.
        /// </summary>
        private void CreateCommands()
        {
            // Clear what we've already got.
            byte orderNo = 0;
            iCommands.Clear();

            // Assign all commands to the listing.
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Clear", "Commands.Description.Clear", CommandNumber.Clear, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Status", "Commands.Description.Status", CommandNumber.Status, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.SoonToClear", "Commands.Description.SoonToClear", CommandNumber.SoonToClear, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.VoiceRequest", "Commands.Description.VoiceRequest", CommandNumber.VoiceRequest, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Ringback", "Commands.Description.Ringback", CommandNumber.Ringback, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.NoJob", "Commands.Description.NoJob", CommandNumber.NoJob, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Emergency", "Commands.Description.Emergency", CommandNumber.Emergency, true, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Start", "Commands.Description.Start", CommandNumber.Start, true, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Finish", "Commands.Description.Finish", CommandNumber.Finish, true, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Recover", "Commands.Description.Recover", CommandNumber.Recover, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.ShortBreak", "Commands.Description.ShortBreak", CommandNumber.ShortBreak, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.LongBreak", "Commands.Description.LongBreak", CommandNumber.LongBreak, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.FinishBreak", "Commands.Description.FinishBreak", CommandNumber.FinishBreak, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.PickedUp", "Commands.Description.PickedUp", CommandNumber.PickedUp, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Yes", "Commands.Description.Yes", CommandNumber.Yes, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.No", "Commands.Description.No", CommandNumber.No, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Outside", "Commands.Description.Outside", CommandNumber.Outside, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Direction", "Commands.Description.Direction", CommandNumber.Direction, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.BreakRequest", "Commands.Description.BreakRequest", CommandNumber.BreakRequest, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.AdvBooking", "Commands.Description.AdvBooking", CommandNumber.AdvBooking, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.BidRequest", "Commands.Description.BidRequest", CommandNumber.BidRequest, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Fare", "Commands.Description.Fare", CommandNumber.Fare, false, CommandAction.Fare));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Bid", "Commands.Description.Bid", CommandNumber.Bid, false, CommandAction.Bid));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.Plot", "Commands.Description.Plot", CommandNumber.Plot, false, CommandAction.Plot));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.EtaCallback", "Commands.Description.EtaCallback", CommandNumber.EtaCallback, false, CommandAction.EtaCallback));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.DriverTimeLeft", "Commands.Description.DriverTimeLeft", CommandNumber.DriverTimeLeft, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.AcceptVehicle", "Commands.Description.AcceptVehicle", CommandNumber.AcceptVehicle, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.RejectVehicle", "Commands.Description.RejectVehicle", CommandNumber.RejectVehicle, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.AccountBalance", "Commands.Description.AccountBalance", CommandNumber.AccountBalance, false, CommandAction.SendMessage));
            if (Configuration.Current.Swipe.UsingCreditCards || Configuration.Current.Swipe.UseExternalCardHandler || Configuration.Current.Swipe.LaunchGSoftPaymentApp)
            {
                iCommands.Add(new CommandsDataRow(orderNo++, "Commands.CreditCard", "Commands.Description.CreditCard", CommandNumber.CreditCard, false, CommandAction.CreditCard));
            }
            if (Configuration.Current.Swipe.UsingCreditCards)
            {
                iCommands.Add(new CommandsDataRow(orderNo++, "Commands.LastTransaction", "Commands.Description.LastTransaction", CommandNumber.LastTransaction, false, CommandAction.SendMessage));
            }
            if (Configuration.Current.Swipe.UsingLoyaltyCards)
            {
                iCommands.Add(new CommandsDataRow(orderNo++, "Commands.LoyaltyCard", "Commands.Description.LoyaltyCard", CommandNumber.LoyaltyCard, false, CommandAction.LoyaltyCard));
            }
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.DocumentNumber", "Commands.Description.DocumentNumber", CommandNumber.DocNumber, false, CommandAction.DocNumber));
            iCommands.Add(new CommandsDataRow(orderNo++, "Commands.ZoneEnquiry", "Commands.Description.ZoneEnquiry", CommandNumber.ZoneEnquiry, false, CommandAction.ZoneEnquiry));

            // Ones that aren't in the configurable list.
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.VoiceChannel1", "Commands.Description.VoiceChannel1", CommandNumber.VoiceChannel1, false, CommandAction.VoiceChannel1));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.VoiceChannel2", "Commands.Description.VoiceChannel2", CommandNumber.VoiceChannel2, false, CommandAction.VoiceChannel2));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.DroppedOff", "Commands.Description.DroppedOff", CommandNumber.PassengerDroppedOff, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.CancelRequests", "Commands.Description.CancelRequests", CommandNumber.CancelRequests, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.LimitWork", "Commands.Description.LimitWork", CommandNumber.LimitWork, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.PhoneCustomer", "Commands.Description.PhoneCustomer", CommandNumber.PhoneCustomer, true, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.RequestFare", "Commands.Description.RequestFare", CommandNumber.RequestFare, false, CommandAction.SendMessage));
            iCommands.Add(new CommandsDataRow(KOrderNone, "Commands.VehicleQuery", "Commands.Description.VehicleQuery", CommandNumber.VehicleQuery, true, CommandAction.VehicleQuery));

            // Reset order and take it from the commands map, if there is one.
            using (SettingsFile settingsFile = new SettingsFile())
            {
                if (settingsFile.Open("CommandsMap.txt", "Commands"))
                {
                    foreach (CommandsDataRow commandRow in iCommands)
                    {
                        commandRow.OrderPosition = CommandsDataSource.KOrderNone;
                    }

                    // Restore the order from the commands map.
                    orderNo = 0;
                    string commandLine;

                    while ((commandLine = settingsFile.ReadLine()) != String.Empty)
                    {
                        for (int i = 0; i < iCommands.Count; i++)
                        {
                            CommandsDataRow commandRow = iCommands[i];

                            if (commandRow.UntranslatedCommandName == "Commands." + commandLine)
                            {
                                commandRow.OrderPosition = orderNo;
                                orderNo++;
                            }
                        }
                    }
                }
            }

            this.Populate();
        }

        /// <summary>
        /// Populates this data source from the master list.
        /// </summary>
        private void Populate()
        {
            this.Clear();

            foreach (CommandsDataRow row in iCommands)
            {
                if (row.OrderPosition != CommandsDataSource.KOrderNone)
                {
                    Add(row);
                }
            }
        }

        /// <summary>
        /// Hide base behaviours and types
        /// </summary>
        public new CommandsDataRow this[int pos] { get { return (CommandsDataRow)base[pos]; } }
        public new CommandsDataRow SelectedItem { get { return (CommandsDataRow)base.SelectedItem; } }
        public new CommandsDataRow MoveSelectedTop() { return (CommandsDataRow)base.MoveSelectedTop(); }
        public new CommandsDataRow MoveSelectedUp() { return (CommandsDataRow)base.MoveSelectedUp(); }
        public new CommandsDataRow MoveSelectedDown() { return (CommandsDataRow)base.MoveSelectedDown(); }
        public new CommandsDataRow MoveSelectedBottom() { return (CommandsDataRow)base.MoveSelectedBottom(); }
    }
}
#endif
