/*
 * Connects the taxi data source to the fare meter, navigation, stored parameters, power button,
 * pulse calibration, volumes, start-up settings, transmission statistics and zone lists. Packet
 * handlers named CommHandler_* take server messages, pass the payload to the meter data, zone data
 * or other helpers, then dismiss the matching await screen and tell the user interface. A periodic
 * enable-meter tick recomputes whether the meter may run, watches printer status and can hire the
 * meter on its own. The flags iQueryTariffToHire, iDownloadMeterToHire and
 * iFareCalculationStarting link a hire request to the tariff and timetable replies that finish it.
 * Public methods mostly bring a named screen to the front or save settings to iStorageDatabase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Comms;
using Zaltelio.Comms;
using Zaltelio.Comms.EventLog;
using Zaltelio.Taxi.Application;
using Zaltelio.Core;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Sound;
using Zaltelio.Core.Threading;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Metrology;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.DistanceUnits;
using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Parameters;
using Zaltelio.Taxi.Data.PulseCalibration;
using Zaltelio.Taxi.Data.Themes;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Taxi.Data.ZoneChannels;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Map;
using Zaltelio.UI.Settings;
using Zaltelio.UI.WindowManagement;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Controls.Window;

namespace Zaltelio.Taxi.Data
{
    public partial class TaxiDataSource: TaxiLogic, IEventInitialiser
	{
        /// <summary>
        /// Builds a request for the meter's class and timetable from iMeterData and sends it as an
        /// external request with the configured retry count. It always returns true, whatever
        /// happens to the transmission.
        /// </summary>
        private bool DoSendMeterTimetableRequest(MessageSource aSource)
        {
            byte[] mtrRequest = iMeterData.BuildRequestClassAndTimetableMessage();
            TransmitMessage(Globals.MobileToBaseMessage.EXTERNAL_REQUEST, true, false, mtrRequest, Configuration.Current.AckRetry.MessageRetries, aSource);
            return true;
        }

        /// <summary>
        /// Same pattern as the timetable request, but asks for the tariff. It always returns true.
        /// </summary>
        private bool DoSendMeterTariffRequest(MessageSource aSource)
        {
            byte[] mtrRequest = iMeterData.BuildRequestTariffMessage();
            TransmitMessage(Globals.MobileToBaseMessage.EXTERNAL_REQUEST, true, false, mtrRequest, Configuration.Current.AckRetry.MessageRetries, aSource);
            return true;
        }

        /// <summary>
        /// Sends the internal meter's current fare data as a meter message. It always returns true.
        /// </summary>
        private bool DoSendMeterOffMessage(MessageSource aSource)
        {
            SendMeterMessage(iInternalMeterFareData, aSource);
            return true;
        }
        
        /// <summary>
        /// Passes the stored external meter message and fare data to TransmitMeterMessage.
        /// iExternalMeterFareData is cleared only later, when OnMeterStateAckorNak sees an ACK. It
        /// always returns true.
        /// </summary>
        private bool DoTransmitMeterMessage(MessageSource aSource)
        {
            TransmitMeterMessage(iExternalMeterFareMessage, iExternalMeterFareData, aSource);
            return true;
        }

        /// <summary>
        /// Sends QUERY_TARIFF with no payload. The reply arrives through
        /// CommHandler_ChangeTariffHandler, which calls OnTariffQueryComplete.
        /// </summary>
        private bool DoSendQueryTariffMessage(MessageSource aSource)
        {
            TransmitMessage((Globals.MobileToBaseMessage.QUERY_TARIFF), true, false, null, Configuration.Current.AckRetry.MessageRetries, aSource);
            return true;
        }

        /// <summary>
        /// The class payload is handed straight to the meter data, with no screen dismissed and no
        /// UI notified.
        /// </summary>
        private void CommHandler_MeterClassHandler(Packet aPacket)
        {
            iMeterData.HandleMeterClassMessage(aPacket.data);
        }

        /// <summary>
        /// Acts only when the meter data accepts the timetable. It then clears the timetable await
        /// screen and tells the UI whether the meter is enabled.
        /// </summary>
        private void CommHandler_MeterTimetableHandler(Packet aPacket)
        {	
		    if (iMeterData.HandleMeterTimetableMessage(aPacket.data))
		    {
                iAwaitResponseManager.DismissAwaitResponseScreen(AwaitDataMode.AwaitTimetable);
                iUserInterface.OnMeterTimetableReceived(iMeterEnabled);
                if (iMeterEnabled)
                {
			        // update the meter message with the current readings
			        UpdateMeterMessage();

                    // If a fare calculation was waiting on this timetable, it starts now and the
                    // method returns early. That early return skips the background tariff request
                    // below.
                    if (iFareCalculationStarting)
                    {
                        BeginFareCalculation();
                        return;
			        }
                }
                // The background tariff request runs only when the radio is not the comm link. The
                // tariff handler makes the same check, so on a non-radio link each timetable or
                // tariff reply leads to another request.
                if (!Configuration.Current.Comm.UsingRadio)
                {
                    BackgroundRequestNextTariff();
                }
		    }
        }
        
        /// <summary>
        /// Hands the tariff to the meter data, then decides from the meter data's flags, not from
        /// the packet, what to do next.
        /// </summary>
        private void CommHandler_MeterTariffHandler(Packet aPacket)
        {
	        iMeterData.HandleMeterTariffMessage(aPacket.data);
            // The tariff await screen is dismissed only once a tariff is actually held, so a
            // message the meter data rejects leaves the screen up.
            if (iMeterData.TariffReceived)
            {
                iAwaitResponseManager.DismissAwaitResponseScreen(AwaitDataMode.AwaitTariff);
            }
	        // The UI is notified, and a pending hire carried out, only when a timetable is already
	        // held and the meter is off.
	        if (iMeterData.TimetableReceived && !iMeterData.MeterOn)
	        {
                iUserInterface.OnMeterTariffReceived();

                //If we are meant to hire the meter when we get a tariff message, do that now
                if (iDownloadMeterToHire && iMeterData.TariffReceived)
                {
                    // HireMeter runs before the flag is cleared, so the flag is still set while
                    // the hire is in progress.
                    HireMeter();
                    iDownloadMeterToHire = false;
                }
            }
            if (!Configuration.Current.Comm.UsingRadio)
            {
                BackgroundRequestNextTariff();
            }
        }

        /// <summary>
        /// The enable flag is read from the second payload byte: {x, 0} disables the meter and {x,
        /// 1} enables it. A payload of one byte or less also disables it.
        /// </summary>
        private void CommHandler_EnableMeterHandler(Packet aPacket)
        {
	        if (aPacket.data.Length > 1)
	        {
		        bool lEnabled = (aPacket.data[1] != 0);
            
		        // disable or enable meter by message
		        iDisableMeterByMessage = !lEnabled;
            }else{
                iDisableMeterByMessage = true;
	        }
        }

        /// <summary>
        /// Only a change the meter data accepts is confirmed to the server. The confirmation echoes
        /// the message minus its first byte, which holds the tariff index. For example, a 5-byte
        /// message yields a 4-byte reply made of bytes 1 to 4.
        /// </summary>
        private void CommHandler_ChangeTariffHandler(Packet aPacket)
        {
            byte[] lMessage = aPacket.data;

            // store the new tariff index
            if (iMeterData.HandleChangeTariffMessage(lMessage))
            {
                // shorten the tariff index off the front of the message, confirm to server 
                byte[] lRadioMessage = new byte[lMessage.Length - 1];
                Buffer.BlockCopy(lMessage, 1, lRadioMessage, 0, lRadioMessage.Length);
                TransmitMessage(Globals.MobileToBaseMessage.CHANGE_TARIFF, true, false, lRadioMessage, Configuration.Current.AckRetry.MessageRetries, MessageSource.None);
            }

            // dissmiss change tariff await screen
            iAwaitResponseManager.DismissAwaitResponseScreen(AwaitDataMode.AwaitChangeTariff);

            // progress with the next stage of the hire process
            OnTariffQueryComplete(true);
        }

        /// <summary>
        /// On an ACK the pending external fare data is dropped. On a NAK it is kept, so
        /// iExternalMeterFareData still holds the last fare.
        /// </summary>
        private void OnMeterStateAckorNak(bool aAck)
        {
	        if (aAck)
	        {
		        iExternalMeterFareData = null;
	        }
        }

        /// <summary>
        /// Acts only while a hire is waiting on a tariff query. The flag is cleared first, so a
        /// repeated call cannot hire twice. The hire still goes ahead after a failed query if a
        /// tariff is already held.
        /// </summary>
        private void OnTariffQueryComplete(bool aSuccess)
        {
            if (iQueryTariffToHire)
            {
                iQueryTariffToHire = false;
                if (aSuccess || iMeterData.TariffReceived)
                {
                    iMeterData.OnTariffQueryComplete();
                    HireMeter();
                }
            }
        }
        
        /// <summary>
        /// A periodic tick that derives the meter-enable state from two sources, a GPRS silence
        /// timeout and a server message, and applies it. It also checks the printer and can hire
        /// the meter automatically.
        /// </summary>
        private void OnEnableMeterTimerTick(object aSender, EventArgs aArgs)
        {
	        int lGprsTimeout = Configuration.Current.Meter.GprsDisableMeterTime;
	        // With a timeout of zero or less the GPRS flag keeps its previous value rather than
	        // being reset.
	        if (lGprsTimeout > 0)
	        {
		        iDisableMeterByGprsTimeout = HaveNotReceivedDataFor(lGprsTimeout);
	        }
	        bool lMeterEnabled = !iDisableMeterByGprsTimeout && !iDisableMeterByMessage;
	        // A change of enable state is applied only while no meter is active, so a disable that
	        // arrives mid-hire takes effect on the first tick after the hire ends.
	        if (lMeterEnabled != iMeterEnabled && !MeterActive)
	        {
   		        iMeterEnabled = lMeterEnabled;
		        if (iExternalMeterHandler != null) iExternalMeterHandler.Enable(lMeterEnabled);
		        if (Configuration.Current.Meter.UsingMeter)
                {
                    UpdateMeterMessage();

                    // The meter screen may not exist. A null lookup leaves the screen untouched,
                    // while the external meter and the meter message are still updated.
                    MeterScreen lMeterScreen = (MeterScreen)iWindowManager.GetScreen("MeterScreen");
			        if (lMeterScreen != null)
				        lMeterScreen.EnableMeter(lMeterEnabled);
		        }
	        }

            //Cancel any pending hire related operations if we have been disabled
            if (!lMeterEnabled)
            {
                iQueryTariffToHire = false;
                iDownloadMeterToHire = false;
                iFareCalculationStarting = false;
            }

	        // The status read here is the last one known from before this tick's CheckStatus. A
	        // change therefore shows on the tick after the printer reports it. The meter message
	        // is rebuilt only when detection flips.
	        if (PrinterProtocolHandler.Instance.DetectPrinter && !InternalMeterActive)
	        {
		        IPrinter lPrinter = GetPrinter();
		        PrinterStatus lPrinterStatus = PrinterStatus.NotRecognised;
		        if (lPrinter != null)
		        {
			        lPrinterStatus = lPrinter.GetLastKnownStatus();
			        lPrinter.CheckStatus();
		        }
		        // Only Ok and LowBattery count as detected. NotRecognised, which is also used when
		        // no printer object exists, counts as absent.
		        bool lPrinterDetected = (lPrinterStatus == PrinterStatus.Ok || lPrinterStatus == PrinterStatus.LowBattery);
		        if (iPrinterDetected != lPrinterDetected)
		        {
			        iPrinterDetected = lPrinterDetected;
			        UpdateMeterMessage();
		        }
	        }

	        if (Configuration.Current.Meter.UsingPulseMeter)
	        {
		        // With a pulse meter, movement comes from the meter's pulse speed compared with
		        // the configured minimum 2D speed, not from GPS.
		        VehicleMoving = iMeterData.SpeedInCmPerSecond >= Configuration.Current.Gps.Minimum2DSpeed;
            }

            // Automatic hire needs all of the following: the meter in use, the vehicle moving, the
            // seat sensor on, a timetable received and the meter currently off. Because the meter
            // is then on, later ticks do not hire again.
            if (Configuration.Current.Meter.UsingMeter && VehicleMoving && Device.Current.HardwareInputMonitor.IsSeatSensorOn())
            {
                if (iMeterData.TimetableReceived && !iMeterData.MeterOn)
                    HireMeter();
            }
        }

        public Zaltelio.Taxi.Map.NavigationTree NavigationTree
        {
            get { return iNavigationTree; }
        }

        public Zaltelio.Taxi.Data.Addresses.AddressLookupDataSource LookupAddresses
        {
            get { return iLookupAddresses; }
        }

        /// <summary>
        /// All three lookup flags below read false when no AddressSearcher instance exists.
        /// </summary>
        public bool AddressLookupEnabled
        {
            get { return Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance != null && Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance.AddressLookupEnabled; }
        }

        public bool AddressLookupByAreaEnabled
        {
            get { return Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance != null && Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance.AddressLookupByAreaEnabled; }
        }

        public bool PostcodeLookupEnabled
        {
            get { return Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance != null && Zaltelio.Taxi.Data.Addresses.AddressSearcher.Instance.PostcodeLookupEnabled; }
        }

        /// <summary>
        /// Saves only on an actual change and then marks parameters as changed for whoever polls
        /// ParametersChanged.
        /// </summary>
        public void SelectNavigationSoftware(NavSoftware aNavSoftware)
        {
            if (aNavSoftware != UserInterfaceSettings.NavigationSoftware)
            {
                UserInterfaceSettings.NavigationSoftware = aNavSoftware;
                UserInterfaceSettings.Save();
                iParametersChanged = true;
            }
        }

        /// <summary>
        /// An external navigation app, when present, takes the place of the built-in map screen.
        /// </summary>
        public void ShowMapScreen()
        {
            if (NavigationAppController.Instance != null)
            {
                NavigationAppController.Instance.ShowNavigationSoftware();
            }
            else
            {
                iWindowManager.BringToFront("MapScreen");
            }
        }
        
        /// <summary>
        /// Acts on the item selected in the navigation tree. The three search entries only start an
        /// address lookup and return false, because the address is picked later by the lookup.
        /// Every other entry resolves a map point and returns the result of Navigate. The default
        /// branch treats the item as a custom destination. With nothing selected the method returns
        /// false.
        /// </summary>
        public bool ExecuteNavigation()
        {
            TreeDataItem lDestination = iNavigationTree.GetSelectedItem();

            if (lDestination != null)
            {
                // This placeholder point is replaced in every branch that reaches Navigate.
                MapPoint lLocation = new MapPoint(0, 0);

                switch (lDestination.Name)
                {
                    case "SearchCompositeArea":
                        MainForm.Instance.StartAddressLookup(
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.SelectionOrder.CompositeAreaStreetHouse,
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.AddressSelectionAction.Navigate
                           );
                        return false;

                    case "SearchStreet":
                        MainForm.Instance.StartAddressLookup(
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.SelectionOrder.StreetAreaHouse,
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.AddressSelectionAction.Navigate
                           );
                        return false;

                    case "Postcode":
                        MainForm.Instance.StartAddressLookup(
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.SelectionOrder.PostcodeOnly,
                           Zaltelio.Taxi.Data.Addresses.AddressSearcher.AddressSelectionAction.Navigate
                           );
                        return false;

                    case "Pickup":
                        lLocation = GetCurrentJobPickupLocation();
                        break;

                    case "Destination":
                        lLocation = GetCurrentJobDestinationLocation();
                        break;

                    case "Passenger":
                        lLocation = PassengerLocation;
                        break;

                    case "Emergency":
                        lLocation = GetEmergencyLocation();
                        break;

                    default:
                        lLocation = GetCustomDestinationLocation(lDestination);
                        break;
                }
 
				return MainForm.Instance.Navigate(lLocation, false);
            }
            return false;
        }
        
        public bool NavigateSelectedJobPickup()
        {
            return MainForm.Instance.Navigate(iJobsHistory.SelectedPickup, true);
        }

        public bool NavigateSelectedJobDestination()
        {
            return MainForm.Instance.Navigate(iJobsHistory.SelectedDestination, true);
        }

        public bool NavigatePassenger()
        {
            return MainForm.Instance.Navigate(PassengerLocation, true);
        }
        
        public void AcceptNavigationDestination()
        {
            MapScreen lMapScreen = (MapScreen)iWindowManager.GetScreen("MapScreen");
            if (lMapScreen != null)
            {
                lMapScreen.AcceptDestination();
            }
        }
        
        public void DeclineNavigationDestination()
        {
            MapScreen lMapScreen = (MapScreen)iWindowManager.GetScreen("MapScreen");
            if (lMapScreen != null)
            {
                lMapScreen.DeclineDestination();
            }
        }
        
        public void CancelNavigation()
        {
            MapScreen lMapScreen = (MapScreen)iWindowManager.GetScreen("MapScreen");
            if (lMapScreen != null)
            {
                lMapScreen.CancelNavigation();
            }
        }

        /// <summary>
        /// An invalid location removes the icon rather than drawing it at a meaningless position.
        /// Without a map control instance, nothing happens.
        /// </summary>
        public void ShowMapIcon(MapControl.MapIconType aMapIcon, MapPoint aLocation)
        {
            if (MapControl.Instance != null)
            {
                if (aLocation.Valid)
                {
                    MapControl.Instance.DisplayMapIcon(aMapIcon, aLocation.LongitudeMilliArcSeconds, aLocation.LatitudeMilliArcSeconds);
                }
                else
                {
                    MapControl.Instance.RemoveMapIcon(aMapIcon);
                }
            }
        }

        public void HideMapIcon(MapControl.MapIconType aMapIcon)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.RemoveMapIcon(aMapIcon);
            }
        }

        private void NavigationVoiceVolumeChanged(int aLevel)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.SetVoiceLevel(aLevel);
            }
        }
        
        public ConfigSecurityError ConfigSecurityError
        {
            get { return iConfigSecurityError; }
        }

        /// <summary>
        /// Any security error, including DeviceNotActivated, makes the configuration unreadable.
        /// </summary>
        public bool ConfigurationValidToRead
        {
			get { return iConfigSecurityError == ConfigSecurityError.SecurityOk; }
        }

        public bool ParametersChanged
        {
            get { return iParametersChanged; }
		}

        /// <summary>
        /// Once the configuration is verified, the password is the MDT id and system id, each
        /// zero-padded to four digits. MdtId 42 and SystemId 7 give "00420007". Otherwise the fixed
        /// ToolsPassword is returned.
        /// </summary>
        public string GetToolsPassword()
        {
            if (iConfigSecurityError == ConfigSecurityError.SecurityOk)
            {
                return String.Format("{0:0000}{1:0000}", Configuration.Current.Identity.MdtId, Configuration.Current.Identity.SystemId);
            }
            return ToolsPassword;
        }

        public void SaveParameters(Configuration aConfig)
        {
			SaveParameters(aConfig, false);
		}

        /// <summary>
        /// Saves the configuration, then derives security data from the CRC the save reports and
        /// stores it too. This keeps the pair consistent for LoadParameters to validate. When
        /// aUpdate is false the new configuration is applied at once: security is marked OK and UI
        /// settings, input polarities and printer settings are refreshed.
        /// </summary>
        public void SaveParameters(Configuration aConfig, bool aUpdate)
        {
            ushort lCrc;
            iStorageDatabase.Parameters.Save(aConfig, aUpdate, out lCrc);

            byte[] lConfigSecurity = Security.CreateConfigSecurityData(lCrc);
            iStorageDatabase.ConfigSecurity.Save(lConfigSecurity, aUpdate);

            if (!aUpdate)
            {
                iParametersChanged = true;
                iConfigSecurityError = ConfigSecurityError.SecurityOk;
                UpdateUISettingsFromParameters();
                SetInputPolarities();
                ConfigPrinter();
            }
		}

        /// <summary>
        /// Loads the configuration and checks the stored security data against the load's CRC. A
        /// passing check is still downgraded to DeviceNotActivated when activation codes are in use
        /// and activation has not finished.
        /// </summary>
        public void LoadParameters(bool aParametersUpdated)
        {
            ushort lCrc = 0;
            Configuration.Current = iStorageDatabase.Parameters.Load(out lCrc, false);
            byte[] lSecurityData = iStorageDatabase.ConfigSecurity.Load(false);
            iConfigSecurityError = Security.ValidateConfigSecurityData(lSecurityData, lCrc);
            if (iConfigSecurityError == ConfigSecurityError.SecurityOk &&
				DeviceSecurity.Current.UsingActivationCode && !DeviceSecurity.Current.ActivationComplete)
            {
				iConfigSecurityError = ConfigSecurityError.DeviceNotActivated;
            }

            // After a parameter update only the UI settings are refreshed. Otherwise the UI
            // settings are saved and reloaded with the configured country code and the current
            // language, but only when the configured country differs from the current locale.
            if (aParametersUpdated)
            {
                UpdateUISettingsFromParameters();
                return;
            }
            else if (Configuration.Current.Identity.CountryCode != Locale.Current.CountryCodeId)
            {
                UserInterfaceSettings.Save(Configuration.Current.Identity.CountryCode, Locale.Current.Translations.LanguageCode);
                UserInterfaceSettings.Load();
            }
        }

        public void EditParameters(ParameterTypesDataRow aParameterType)
        {
			if (aParameterType != null)
			{
                ParametersScreen lParametersScreen = (ParametersScreen)iWindowManager.GetScreen("ParametersScreen");
				if (lParametersScreen != null)
				{
					//change the data source and force it to re-display, even if the data
					//source is already set to this parameter type, as the config file
					//may have been modified which means the items listed on the screen
					//may no longer be valid
					lParametersScreen.DataSource = aParameterType;
					iWindowManager.BringToFront(lParametersScreen, true);
				}
			}
		}

        public void SelectGsmNetwork(int aSimIndex)
        {
            GsmNetworkScreen lGsmNetworkScreen = iWindowManager.GetScreen("GsmNetworkScreen") as GsmNetworkScreen;
            if (lGsmNetworkScreen != null)
            {
                lGsmNetworkScreen.SetSimCard(aSimIndex);
                iWindowManager.BringToFront(lGsmNetworkScreen, true);
            }
        }

        public void MdtProgram()
        {
            MdtProgrammerScreen lMdtProgrammerScreen = (MdtProgrammerScreen)iWindowManager.GetScreen("MdtProgrammerScreen");
            if (lMdtProgrammerScreen != null)
            {
                lMdtProgrammerScreen.SetProgrammer(Device.Current.ProgrammerType);
                iWindowManager.BringToFront(lMdtProgrammerScreen, true);
            }
        }

        /// <summary>
        /// Must run on the UI thread, so a call from another thread is re-run there synchronously
        /// through Synchroniser.Invoke.
        /// </summary>
        public void UpdateUISettingsFromParameters()
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke(new SimpleAction(UpdateUISettingsFromParameters));
                return;
            }

            bool lSaveUserInterface = false;
            Configuration lConfig = Configuration.Current;

            if (UserInterfaceSettings.Orientation != lConfig.Misc.ScreenOrientation)
            {
                UserInterfaceSettings.Orientation = lConfig.Misc.ScreenOrientation;
				lSaveUserInterface = true;
            }

            CountryCode lCountryCode = lConfig.Identity.CountryCode;
            // A country change saves and reloads the UI settings and raises OnLocaleChanged. The
            // plain Save below runs only when the country is unchanged but the orientation
            // changed.
            if (lCountryCode != Zaltelio.Locales.Locale.Current.CountryCodeId)
            {
                UserInterfaceSettings.Save(lCountryCode, lCountryCode);
                UserInterfaceSettings.Load();
                iUserInterface.OnLocaleChanged();
            }
            else if (lSaveUserInterface)
            {
                UserInterfaceSettings.Save();
            }
        }

        // Remote Radio Programmer; Forward request to RRP library
        private void CommHandler_RrpRequestHandler(Packet aPacket)
        {
            iRemoteRadioProgrammer.HandleRequest(aPacket.data);
        }

        #region Power management

        /// <summary>
        /// The shutdown-button handler is attached before power monitoring starts.
        /// </summary>
        public void InitPowerHandler()
        {
            Device.Current.Power.ShutDownButtonPressed += new SimpleAction(ShutDownButtonPressed);
            Device.Current.Power.Start();
        }

        public void WakeUp()
        {
            // Power is turned back on only in standby-and-wake mode. The UI is brought forward and
            // the navigation app told it is hidden in every mode.
            if (Configuration.Current.Misc.PowerDownMode == PowerDown.StandbyAndWakeOnEvent)
            {
                Device.Current.Power.TurnOn();
            }

            iUserInterface.BringToFront();

            if (NavigationAppController.Instance != null)
            {
                NavigationAppController.Instance.OnNavigationHidden();
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then ignores the press while any meter is active. Normal and
        /// standby modes behave alike: the shutdown screen pops up only when the operating system
        /// does not handle the key itself. In no-power-down mode the press just turns the power
        /// back on.
        /// </summary>
        private void ShutDownButtonPressed()
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke(new SimpleAction(ShutDownButtonPressed));
                return;
            }

            if (!MeterActive)
            {
                switch (Configuration.Current.Misc.PowerDownMode)
                {
                    case PowerDown.Normal:
                        if (!Device.Current.Power.OpSysActionsPowerKeyPress())
                        {
                            iWindowManager.PopUp("ShutDownScreen");
                        }
                        break;
                    case PowerDown.NoPowerDown:
                        Device.Current.Power.TurnOn();
                        break;
                    case PowerDown.StandbyAndWakeOnEvent:
                        if (!Device.Current.Power.OpSysActionsPowerKeyPress())
                        {
                            iWindowManager.PopUp("ShutDownScreen");
                        }
                        break;
                }
            }
        }

        #endregion

        #region Pulse meter calibration water mark implementation

        public PulseCalibrationDataSource PulseCalibration
        {
            get { return iPulseCalibration; }
            set { iPulseCalibration = value; }
        }

        public DistanceUnitsDataSource DistanceUnits
        {
            get { return iDistanceUnits; }
            set { iDistanceUnits = value; }
        }

        public double LoadPulseCalibration()
        {
            return iStorageDatabase.PulseCalibration.Load(Device.Current.GetCradleUniqueId());
        }

        /// <summary>
        /// Calibration is stored as pulses per metre, keyed to the cradle id. For example, 8000
        /// pulses over 2 units with a multiplier of 1000 give 2000 metres and 4 pulses per metre.
        /// The metre figure is truncated to a whole number by the UInt64 cast, so 3 × 1609.344
        /// becomes 4828. It returns false when pulses, distance or units are missing, or when the
        /// save fails.
        /// </summary>
        public bool SavePulseCalibration()
        {
            UInt64 lPulses = iPulseCalibration.GetPulseCount();
            UInt64 lDistance = iPulseCalibration.GetDistance();
            DistanceUnitsDataRow lDistanceUnits = iPulseCalibration.GetDistanceUnits();

            if (lPulses > 0 && lDistance > 0 && lDistanceUnits != null)
            {
                double lDistanceInMetres = (UInt64)(lDistance * lDistanceUnits.ConvertToMetresMultiplier);
                double lPulsesPerMetre = lPulses / lDistanceInMetres;

                if (iStorageDatabase.PulseCalibration.Save(lPulsesPerMetre, Device.Current.GetCradleUniqueId()))
                {
                    iParametersChanged = true;
                    return true;
                }
            }
            return false;
        }

        #endregion Pulse meter calibration water mark implementation

        public WindowManager WindowManager
        {
            get { return iWindowManager; }
        }

        #region Volume

        public void SaveVolumes()
        {
            iStorageDatabase.Volumes.Save(Volumes.Current);
        }

        /// <summary>
        /// Radio volume exists only with a serial radio in use, and GSM voice volume only with
        /// GPRS. The handlers are attached before the stored levels are loaded, so any LevelChanged
        /// raised while loading reaches the devices.
        /// </summary>
        private void CreateVolumes()
        {
            bool lUsingRadio = Configuration.Current.Comm.UsingRadio && Configuration.Current.Radio.IsSerialRadio;
            bool lUsingGprs = Configuration.Current.Comm.UsingGprs;
            Volumes.Current = new Volumes(lUsingRadio, lUsingGprs);

            Volumes.Current.Navigation.LevelChanged += new Volume.LevelChangedDelegate(NavigationVoiceVolumeChanged);

            if (lUsingRadio) Volumes.Current.Radio.LevelChanged += new Volume.LevelChangedDelegate(RadioVoiceVolumeChanged);
            if (lUsingGprs) Volumes.Current.GsmVoice.LevelChanged += new Volume.LevelChangedDelegate(GsmVoiceVolumeChanged);

            iStorageDatabase.Volumes.Load(Volumes.Current);
        }

        private void RadioVoiceVolumeChanged(int aLevel)
        {
            iCommHandler.RadioVoiceVolumeChanged(aLevel);
        }

        /// <summary>
        /// Always drives the first modem, index 0, and casts the level to uint.
        /// </summary>
        private void GsmVoiceVolumeChanged(int aLevel)
        {
            Device.Current.GetModem(0).SetVoiceCallVolume((uint)aLevel);
        }

        #endregion

        #region Start-up info message

        /// <summary>
        /// Applies the server's start-up settings for meter, jobs, command compression, locale and
        /// system settings. Some effects happen only on the first start-up message seen since
        /// start: the UI is told that system settings changed, and the first tariff request is
        /// made.
        /// </summary>
        private void CommHandler_StartUpInfoHandler(Packet aPacket)
        {
            bool lFirstStartUp = !iReceivedStartUpInfo;
            iReceivedStartUpInfo = true;

            StartUpMessage lMessage = new StartUpMessage(aPacket);

            // accept meter message setting
            iMeterData.SetTimetableClass(lMessage.TimetableClass);
            iMeterEmulationEnabled = lMessage.MeterEmulation;

            // accept job message setting
            MdtStatus.Instance.SelectDestination = lMessage.SelectDestination;

            // store whether command numbers are to be compressed to 1 byte
            iCompressedCommandHeading = lMessage.CompressedCommandHeading;

            // check language etc, save if different
            if (!UserInterfaceSettings.Core.Equals(lMessage.CoreSettings))
            {
                UserInterfaceSettings.Core = lMessage.CoreSettings;
                UserInterfaceSettings.Save();
                iUserInterface.OnLocaleChanged();
            }

            // update radio, collect-cancel sound control, printer strings
            bool lSystemSettingsChanged = UpdateSystemSettings(lMessage.SystemSettings);

            // update UI
            iUserInterface.OnStartupReceived(lMessage, lSystemSettingsChanged && lFirstStartUp);

            // Immediately request new tariff index; of no interest if we are a VTS
            if (lFirstStartUp && !Configuration.Current.Comm.UsingRadio)
            {
                BackgroundRequestNextTariff();
            }
        }

        /// <summary>
        /// Stores and persists the new system settings, then re-applies what depends on them. It
        /// returns true if the meter, emergency, misc or swipe section differs from the previous
        /// settings. The checks stop at the first difference.
        /// </summary>
        private bool UpdateSystemSettings(SystemSettings aSystemSettings)
        {
            SystemSettings lPreviousSettings = DeviceSecurity.Current.SystemSettings;
            DeviceSecurity.Current.SystemSettings = aSystemSettings;

            // store the new system settings
            iStorageDatabase.DeviceSecurity.Save(DeviceSecurity.Current, false);
            
			// DisableOnBoot applies only while the MDT status is not yet initialised or not
			// working. A start-up message during normal working leaves the meter enable flag
			// alone.
			if (!MdtStatus.Instance.Initialised || !MdtStatus.Instance.Working)
			{
				// Disable meter on boot if configured
				if (Configuration.Current.Meter.DisableOnBoot)
				{
					iDisableMeterByMessage = true;
				}
			}

            // change input polarities
            SetInputPolarities();

            // configure fudge printer ticket
            ConfigPrinter();

            // refresh any fare information strings which are now out of date
            iFareInformation.RefreshOptionalFields();

            return Configuration.Current.Meter.MeterSettingsChanged(lPreviousSettings, aSystemSettings) ||
                   Configuration.Current.Emergency.EmergencySettingsChanged(lPreviousSettings) ||
                   Configuration.Current.Misc.MiscSettingsChanged(lPreviousSettings) ||
                   Configuration.Current.Swipe.SwipeSettingsChanged(lPreviousSettings);
        }

        #endregion

        #region Themes

        public ThemesDataSource Themes
        {
            get { return iThemes; }
            set { iThemes = value; }
        }

        public void SetListTextSize(double aListTextSize)
        {
            UserInterfaceSettings.ListTextSize = aListTextSize;
            MainForm.Instance.SetListViewFontSize(aListTextSize);
            UserInterfaceSettings.Save();
        }

        #endregion

        #region Tx Stats

        public TxStatsDataSource CurrentTxStatistics
        {
            get { return iCurrentTxStatistics; }
        }

        public TxStatsDataSource OverallTxStatistics
        {
            get { return iOverallTxStatistics; }
        }

        /// <summary>
        /// Uses BeginInvoke, so a call from another thread queues the update and returns without
        /// waiting. The current and overall statistics are always updated together.
        /// </summary>
        private void TxStats_MessageSent()
        {
            // this method may be called from non-runtime thread
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.BeginInvoke(new TxStatsMessageSentDelegate(TxStats_MessageSent));
                return;
            }
            iCurrentTxStatistics.MessageSent();
            iOverallTxStatistics.MessageSent();
        }

        private void TxStats_AckReceived(int aRetryCount)
        {
            iCurrentTxStatistics.AckReceived(aRetryCount);
            iOverallTxStatistics.AckReceived(aRetryCount);
        }

        private void TxStats_NakReceived()
        {
            iCurrentTxStatistics.NakReceived();
            iOverallTxStatistics.NakReceived();
        }
        #endregion

        #region Zone Information

        public ZoneDataSource ZoneInformation
        {
            get { return iZonesInformation; }
        }
        
        public ZoneLocator ZoneLocator
        {
            get { return iZoneLocator; }
        }

        public ZoneChannelsInfo ZoneChannelsInfo
        {
            get { return iZoneChannelsInfo; }
        }

        public ZonesSortDataSource ZonesSortColumns
        {
            get { return iZoneSortMethods; }
        }

        public void PopUpPlotInZoneScreen()
        {
            // Opens a numeric entry of up to 3 digits, with no initial text. The entered value is
            // routed by the PlotInZone action.
            MainForm.Instance.PopUpNumericEntryScreen("PlotInZoneScreen.Title", String.Empty, 3, ValueEntryAction.PlotInZone, true);
        }

        public void PopUpEnquireInZoneScreen()
        {
            // The selected zone pre-fills the entry only when the zones screen is in front. From
            // any other screen the entry starts empty.
            String lZoneNumber = String.Empty;

            //Use the selected zone number as previous input
            if (iWindowManager.FrontScreenName == "ZonesScreen")
            {
                ZoneDataRow lZone = iZonesInformation.SelectedItem;
                if (lZone != null)
                    lZoneNumber = lZone.Number.ToString();
            }

            MainForm.Instance.PopUpNumericEntryScreen("EnquireInZoneScreen.Title", lZoneNumber, 3, ValueEntryAction.EnquireInZone, true);
        }

        public void PopUpVehicleQueryInZoneScreen()
        {
            MainForm.Instance.PopUpNumericEntryScreen("VehicleQueryInZoneScreen.Title", String.Empty, 3, ValueEntryAction.VehicleQueryInZone, true);
        }

        public ZoneChannels.ZoneChannels GetZonesChannelInfo(short aZoneNumber)
        {
            return iZoneChannelsInfo.GetZoneChannelInfo(aZoneNumber);
        }

        /// <summary>
        /// Sorts by the selected method. The choice is remembered as the default only when the
        /// method is not Activity, so SortZonesByActivity(false) can restore the last non-activity
        /// sort.
        /// </summary>
        public void SortZones(bool aAscending)
        {
            ZonesSortDataRow lSortMethod = iZoneSortMethods.SelectedItem;

            if (lSortMethod != null)
            {
                iZonesInformation.Sort(lSortMethod.Method, aAscending);

                // don't save the zone list state if we have sorted by activity
                // as the state will become invalid eg by distance
                if (lSortMethod.Method != ZoneSortMethod.Activity)
                {
                    iDefaultZoneSortMethod = lSortMethod.Method;
                    iDefaultZoneSortAscending = aAscending;
                }
            }
        }

        public void SortZonesByActivity(bool aActivity)
        {
            if (aActivity)
            {
                iZoneSortMethods.SetSelectedMethod(ZoneSortMethod.Activity);
                SortZones(true);
            }
            else
            {
                iZoneSortMethods.SetSelectedMethod(iDefaultZoneSortMethod);
                SortZones(iDefaultZoneSortAscending);
            }
        }

        /// <summary>
        /// Sends a plot for the selected zone, with no range check. Nothing is sent when no zone is
        /// selected.
        /// </summary>
        public void ExecutePlot()
        {
            ZoneDataRow lZone = iZonesInformation.SelectedItem;
            if (lZone != null)
            {
                SendCommand(false, lZone.Number);
            }
        }

        public void PlotInZone(int aZoneNumber)
        {
            // Zone numbers outside 0 to KMaxZone are dropped silently.
            if (aZoneNumber >= 0 && aZoneNumber <= KMaxZone)
            {
                // send command, set timer and time out
                SendCommand(false, aZoneNumber);
            }
        }

        public void EnquireInZone(int aZoneNumber)
        {
            // An enquiry is sent as the zone number plus 500, so zone 12 is sent as 512.
            if (aZoneNumber >= 0 && aZoneNumber <= KMaxZone)
            {
                // send command, set timer and time out
                SendCommand(false, (aZoneNumber + 500));
            }
        }

        /// <summary>
        /// The locator is paused while the zones and polygons are swapped and saved, and resumed
        /// afterwards. Parameters are saved, which refreshes the UI, only when the displayed-zone
        /// count changed.
        /// </summary>
        public void ReplaceZones(IEnumerable<ZoneDataRow> aZones, ZonePolygons aPolygons, short aZonesDisplayed)
        {
            iZoneLocator.Paused = true;

            // save new zones information
            bool lUpdateParameters = (Configuration.Current.Misc.ZonesDisplayed != aZonesDisplayed);
            Configuration.Current.Misc.ZonesDisplayed = aZonesDisplayed;
            iZonesInformation.ResetZones(aZones);
            iZonesInformation.FilterZones();
            iZoneLocator.ZonePolygons = aPolygons;
            iZonesInformation.UpdateZonePolygons(aPolygons);
            iStorageDatabase.Zones.Save(iZonesInformation, false);
            iStorageDatabase.ZonePoints.Save(aPolygons, false);

            // save parameters and update UI
            if (lUpdateParameters)
            {
                SaveParameters(Configuration.Current);
            }

            iZoneLocator.Paused = false;
        }

        private void CommHandler_ZoneInfoColumnHandler(Packet aPacket)
        {
            iUserInterface.OnZonesUpdated(iZonesInformation.ColumnUpdate(aPacket.data));
        }

        private void CommHandler_ZoneUpdateHandler(Packet aPacket)
        {
            iUserInterface.OnZonesUpdated(iZonesInformation.Update(aPacket.data));
        }

        private void CommHandler_ZonePageUpdateHandler(Packet aPacket)
        {
            iUserInterface.OnZonesUpdated(iZonesInformation.PageUpdate(aPacket.data));
        }

        /// <summary>
        /// The queue list is searched for this MDT's own id. MdtStatus is updated only when an
        /// entry for that id is found.
        /// </summary>
        private void CommHandler_QueuePositionUpdateHandler(Packet aPacket)
        {
            ushort lMdtId = Configuration.Current.Identity.MdtId;

            Byte lZone;
            Boolean lAtZone;
            byte lPositionInZone;
            QueueUpdateList lQueueUpdateList = new QueueUpdateList(aPacket.data);
            if (lQueueUpdateList.GetInformation(lMdtId, out lZone, out lAtZone, out lPositionInZone))
            {
                MdtStatus.Instance.Update(lZone, lPositionInZone, lAtZone);
            }
        }

        #endregion Zone Information
    }
}
