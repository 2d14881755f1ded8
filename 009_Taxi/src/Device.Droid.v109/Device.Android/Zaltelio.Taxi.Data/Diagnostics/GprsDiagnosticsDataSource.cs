/*
 * Keeps the rows of a GPRS diagnostics table up to date: the constructor adds ten rows keyed by
 * GprsValueType, and each update method converts its input to text and passes it to the base
 * UpdateValue, which rewrites a row only when its text changed. The connection state is also kept
 * in a field; Update(GprsConnectionState) stores it, refreshes the Status row and raises
 * ConnectionStateChanged, and Priority ranks the stored state. Most row values are translation
 * keys, but only the Status and SimIndex rows are created with the translate flag, so only they
 * are looked up when displayed; the registration text is translated here before it is stored.
 */
using Zaltelio.Comms.Protocol;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;
using Zaltelio.Devices.Modem;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Diagnostics
{
    /// <summary>
    /// Gprs diagnostic data source.
    /// </summary>
    internal class GprsDiagnosticsDataSource : DiagnosticsDataSource, IGprsDiagnostics
    {
        #region GprsValueType enum
        /// <summary>
        /// Each member, cast to int, is the ValueType key of one row; the display order comes from
        /// the Add calls in CreateDiagnostics, where SimIndex is added before GprsApn, not from the
        /// order of this enum.
        /// </summary>
        public enum GprsValueType
        {
            Status,
            BytesReceived,
            CentralAddress,
            GprsApn,
            GprsUsername,
            GprsPassword,
            SimIndex,
            SignalStrength,
            Operator,
            Registration
        }
        #endregion // GprsValueType enum

        /// <summary>
        /// Written only by Update(GprsConnectionState), so it keeps the default GprsConnectionState
        /// value until the first state is reported.
        /// </summary>
        private GprsConnectionState iConnectionState;

        /// <summary>
        /// Event fired when the Gprs connection state changes
        /// </summary>
        public event SimpleAction ConnectionStateChanged;

        /// <summary>
        /// Rows must exist before any update, because UpdateValue only changes existing rows and
        /// returns false when the key is not there.
        /// </summary>
        public GprsDiagnosticsDataSource()
        {
            CreateDiagnostics();
        }

        /// <summary>
        /// Gets the Gprs connection state
        /// </summary>
        public GprsConnectionState ConnectionState
        {
            get { return iConnectionState; }
        }

        /// <summary>
        /// Returns a priority value of the current Gprs connection state
        /// </summary>
        public int Priority
        {
            // Later connection stages rank higher: StartingModem 10, Registering 12, Connecting
            // 14, RequestingAddress 16, ConnectedOnGprs 18, and Connected or ACK_1 both 20; every
            // other state, including failures and any state not listed, ranks 0.
            get
            {
                switch (iConnectionState)
                {
                    #region GprsConnectionStatus.StartingModem
                    case GprsConnectionState.StartingModem:
                        return 10;
                    #endregion // GprsConnectionStatus.StartingModem

                    #region GprsStatus.Registering
                    case GprsConnectionState.Registering:
                        return 12;
                    #endregion // GprsConnectionStatus.Registering

                    #region GprsStatus.Connecting
                    case GprsConnectionState.Connecting:
                        return 14;
                    #endregion // GprsConnectionStatus.Connecting

                    #region GprsStatus.RequestingAddress
                    case GprsConnectionState.RequestingAddress:
                        return 16;
                    #endregion // GprsConnectionStatus.RequestingAddress

                    #region GprsStatus.ConnectedOnGprs
                    case GprsConnectionState.ConnectedOnGprs:
                        return 18;
                    #endregion // GprsConnectionStatus.ConnectedOnGprs

                    #region GprsStatus.ConnectedToBase
                    case GprsConnectionState.Connected:
                    case GprsConnectionState.ACK_1:
                        return 20;
                    #endregion // GprsConnectionStatus.ConnectedToBase

                    #region GprsStatus.Off, GprsStatus.NoSim, GprsStatus.ConnectionFailed, GprsStatus.NoCarrier
                    default:
                        return 0;
                    #endregion // GprsStatus.Off, GprsStatus.NoSim, GprsStatus.ConnectionFailed, GprsStatus.NoCarrier
                }
            }
        }

        #region UpdateSimIndex Methods
        /// <summary>
        /// Reads the SIM settings for the index from the current configuration and shows the APN,
        /// username and password exactly as stored, since those rows are not translated; the
        /// SimIndex row receives a translation key.
        /// </summary>
        public void UpdateSimIndex(int aSimIndex)
        {
            SimSettings simSettings = Configuration.Current.Comm.GetSimSettings(aSimIndex);
            UpdateValue((int)GprsValueType.GprsApn, simSettings.Apn);
            UpdateValue((int)GprsValueType.GprsUsername, simSettings.Username);
            UpdateValue((int)GprsValueType.GprsPassword, simSettings.Password);
            UpdateValue((int)GprsValueType.SimIndex, GetSimIndexString(aSimIndex));
        }
        #endregion // UpdateSimIndex Methods

        #region Update Methods
        /// <summary>
        /// The change check keeps a repeated state from rewriting the row or raising the event
        /// again; the field and the row are both updated before the event fires, so handlers that
        /// read ConnectionState or Priority see the new state.
        /// </summary>
        public void Update(GprsConnectionState aConnectionState)
        {
            if (iConnectionState != aConnectionState)
            {
                iConnectionState = aConnectionState;
                UpdateValue((int)GprsValueType.Status, GetGprsStateString(aConnectionState));

                if (ConnectionStateChanged != null)
                {
                    ConnectionStateChanged();
                }
            }
        }

        /// <summary>
        /// Builds the signal, operator and registration texts from one SignalInfo. For example,
        /// operator "Net", network type "3G", registration 3 and reject cause 11 give "Net (3G)"
        /// and "3: " followed by the translated Denied text and then " (" + translated cause label
        /// + " 11)". The format string places {1}, the cause label, before {0}, the number.
        /// </summary>
        public void UpdateSignalStrength(SignalInfo aInfo)
        {
            string signalStrength = aInfo.SignalStrength.ToString();

            string currentOperator = aInfo.Operator;

            string registration = GetRegistrationText(aInfo.Registration);
            string networkType = aInfo.NetworkTypeSymbol;
            if (!string.IsNullOrEmpty(networkType))
            {
                currentOperator += " (" + networkType + ")";
            }

            if (aInfo.NetworkRejectCause != 0)
            {
                registration += string.Format(" ({1} {0})", aInfo.NetworkRejectCause, Locale.Current.Translations["Registration.Cause"]);
            }

            // A live reading swaps the row's label key as well as its value, so the three-argument
            // UpdateValue is used, which changes both the DisplayName and the Value.
            string signalString = aInfo.Live ? "GprsDiagnosticsScreen.SignalStrengthLive" : "GprsDiagnosticsScreen.SignalStrength";
            UpdateValue((int)GprsValueType.SignalStrength, signalString, signalStrength);
            UpdateValue((int)GprsValueType.Operator, currentOperator);
            UpdateValue((int)GprsValueType.Registration, registration);
        }

        /// <summary>
        /// Overload chosen by argument type: an int count goes to the BytesReceived row, converted
        /// with ToString.
        /// </summary>
        public void Update(int aBytesReceived)
        {
            UpdateValue((int)GprsValueType.BytesReceived, aBytesReceived.ToString());
        }

        /// <summary>
        /// A string argument selects this overload and is shown as the central address without
        /// translation.
        /// </summary>
        public void Update(string aCentralAddress)
        {
            UpdateValue((int)GprsValueType.CentralAddress, aCentralAddress);
        }
        #endregion // Update Methods

        /// <summary>
        /// Every row starts with an empty value; only Status and SimIndex pass true for the
        /// translate flag, because their values are translation keys rather than plain text.
        /// </summary>
        private void CreateDiagnostics()
        {
            Add(new DiagnosticsDataRow((int)GprsValueType.Status, "GprsDiagnosticsScreen.Status", string.Empty, true));
            Add(new DiagnosticsDataRow((int)GprsValueType.BytesReceived, "GprsDiagnosticsScreen.BytesReceived", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.CentralAddress, "GprsDiagnosticsScreen.CentralAddress", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.SimIndex, "GprsDiagnosticsScreen.SimCard", string.Empty, true));
            Add(new DiagnosticsDataRow((int)GprsValueType.GprsApn, "GprsDiagnosticsScreen.GprsApn", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.GprsUsername, "GprsDiagnosticsScreen.GprsUsername", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.GprsPassword, "GprsDiagnosticsScreen.GprsPassword", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.SignalStrength, "GprsDiagnosticsScreen.SignalStrength", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.Operator, "GprsDiagnosticsScreen.Operator", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GprsValueType.Registration, "GprsDiagnosticsScreen.Registration", string.Empty, false));
        }

        /// <summary>
        /// Maps a state to the translation key shown in the Status row. Connected and ACK_1 share
        /// the ConnectedToBase key, ConnectionFailedNoCarrier uses NoCarrier, and any state not
        /// listed gets the Unknown key.
        /// </summary>
        private string GetGprsStateString(GprsConnectionState aConnectionState)
        {
            switch (aConnectionState)
            {
                #region GprsStatus.Off
                case GprsConnectionState.Off:
                    return "GprsStatus.Off";
                #endregion // GprsStatus.Off

                #region GprsStatus.StartingModem
                case GprsConnectionState.StartingModem:
                    return "GprsStatus.StartingModem";
                #endregion // GprsStatus.StartingModem

                #region GprsStatus.Registering
                case GprsConnectionState.Registering:
                    return "GprsStatus.Registering";
                #endregion // GprsStatus.Registering

                #region GprsStatus.Connecting
                case GprsConnectionState.Connecting:
                    return "GprsStatus.Connecting";
                #endregion // GprsStatus.Connecting

                #region GprsStatus.ConnectionFailed
                case GprsConnectionState.ConnectionFailed:
                    return "GprsStatus.ConnectionFailed";
                #endregion // GprsStatus.ConnectionFailed

                #region GprsStatus.NoCarrier
                case GprsConnectionState.ConnectionFailedNoCarrier:
                    return "GprsStatus.NoCarrier";
                #endregion // GprsStatus.NoCarrier

                #region GprsStatus.ConnectedOnGprs
                case GprsConnectionState.ConnectedOnGprs:
                    return "GprsStatus.ConnectedOnGprs";
                #endregion // GprsStatus.ConnectedOnGprs

                #region GprsStatus.ConnectedToBase
                case GprsConnectionState.Connected:
                case GprsConnectionState.ACK_1:
                    return "GprsStatus.ConnectedToBase";
                #endregion // GprsStatus.ConnectedToBase

                #region GprsStatus.RequestingAddress
                case GprsConnectionState.RequestingAddress:
                    return "GprsStatus.RequestingAddress";
                #endregion // GprsStatus.RequestingAddress

                #region GprsStatus.NoSim
                case GprsConnectionState.NoSimDetected:
                    return "GprsStatus.NoSimDetected";
                #endregion // GprsStatus.NoSim

                #region GprsStatus.Unknown
                default:
                    return "GprsStatus.Unknown";
                    #endregion // GprsStatus.Unknown
            }
        }

        /// <summary>
        /// Index 0 is the first SIM; index 1 is shown as the external SIM when the device reports
        /// an external modem, otherwise as the second SIM; any other index yields an empty string.
        /// </summary>
        private string GetSimIndexString(int aSimIndex)
        {
            switch (aSimIndex)
            {
                #region SIM 1
                case 0:
                    return "GprsDiagnosticsScreen.Sim1";
                #endregion // SIM 1

                #region SIM 2
                case 1:
                    if (Device.Current.ExternalModemAvailable)
                    {
                        return "GprsDiagnosticsScreen.SimExternal";
                    }

                    return "GprsDiagnosticsScreen.Sim2";
                #endregion // SIM 2

                #region Unkown
                default:
                    return string.Empty;
                #endregion // Unkown
            }
        }

        /// <summary>
        /// Codes 0, 1, 2, 3 and 5 select their own key, and any other code keeps the Unknown key.
        /// Code 255 returns the translated Unknown text alone; every other code is prefixed with
        /// its number, so 5 gives "5: " followed by the translated RegisteredRoaming text and 4
        /// gives "4: " followed by the translated Unknown text.
        /// </summary>
        private string GetRegistrationText(byte aRegistration)
        {
            string registration = "Registration.Unknown";

            switch (aRegistration)
            {
                case 0:
                    registration = "Registration.NotRegistered";
                    break;
                case 1:
                    registration = "Registration.RegisteredHome";
                    break;
                case 2:
                    registration = "Registration.Searching";
                    break;
                case 3:
                    registration = "Registration.Denied";
                    break;
                case 5:
                    registration = "Registration.RegisteredRoaming";
                    break;
                case 255:
                    return Locale.Current.Translations[registration];
            }
            
            return aRegistration.ToString() + ": " + Locale.Current.Translations[registration];
        }
    }
}
