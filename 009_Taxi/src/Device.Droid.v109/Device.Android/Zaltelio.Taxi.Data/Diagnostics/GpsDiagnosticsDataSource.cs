/*
 * Keeps the rows of a GPS diagnostics table: the constructor adds seven rows keyed by
 * GpsValueType, seeding the COM port and baud rate from the device, and the update methods turn
 * readings into text and pass them to the base UpdateValue. The Update overloads are chosen by
 * argument type: a reader state, a dilution value or a satellite list. Only the Using and Status
 * rows hold translation keys and carry the translate flag.
 */
using System.Collections.Generic;
using Zaltelio.Core.Gps;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Diagnostics
{
    /// <summary>
    /// Gps diagnostic data source.
    /// </summary>
    internal class GpsDiagnosticsDataSource : DiagnosticsDataSource, IGpsDiagnostics
    {       
        #region GpsValueType enum
        /// <summary>
        /// Each member, cast to int, is the ValueType key of one row; rows are added in this same
        /// order.
        /// </summary>
        public enum GpsValueType
        {
            Using,
            Status,
            PDop,
            ActiveSatellitesPrn,
            ActiveSatellitesSNR,
            ComPort,
            BaudRate,
        }
        #endregion // GpsValueType enum

        public GpsDiagnosticsDataSource()
        {
            CreateDiagnostics();
        }

        #region Update Methods
        /// <summary>
        /// Stores a translation key rather than text, which the row translates when displayed.
        /// </summary>
        public void Update(GpsReader.GpsState aGpsState)
        {            
            UpdateValue((int)GpsValueType.Status, GetGpsStateString(aGpsState));
        }

        /// <summary>
        /// Formatted with double.ToString, so the text follows the current culture and is not
        /// rounded.
        /// </summary>
        public void Update(double aDop)
        {
            UpdateValue((int)GpsValueType.PDop, aDop.ToString());
        }

        /// <summary>
        /// Builds two comma-separated lists in the same order, so the nth PRN matches the nth SNR.
        /// For example, satellites (5, 30) and (12, 41) give "5, 12" and "30, 41"; an empty list
        /// clears both rows to empty strings.
        /// </summary>
        public void Update(List<SatelliteInfo> aActiveSatellites)
        {
            string separator = string.Empty;
            string prnNos = string.Empty, snrNos = string.Empty;

            foreach (SatelliteInfo active in aActiveSatellites)
            {
                prnNos += separator + active.PrnNumber.ToString();
                snrNos += separator + active.SignalToNoiseRatio.ToString();
                separator = ", ";
            }

            UpdateValue((int)GpsValueType.ActiveSatellitesPrn, prnNos);
            UpdateValue((int)GpsValueType.ActiveSatellitesSNR, snrNos);
        }
        #endregion // Update Methods

        #region UpdateComPort Methods
        /// <summary>
        /// Overwrites the port value the row was seeded with in CreateDiagnostics.
        /// </summary>
        public void UpdateComPort(string aComPort)
        {
            UpdateValue((int)GpsValueType.ComPort, aComPort);
        }
        #endregion // UpdateComPort Methods

        #region UpdateBaudRate Methods
        public void UpdateBaudRate(int aBaudRate)
        {
            UpdateValue((int)GpsValueType.BaudRate, aBaudRate.ToString());
        }
        #endregion // UpdateBaudRate Methods

        #region UpdateUsing Methods
        /// <summary>
        /// Chooses between two translation keys; the row is created with the translate flag, so the
        /// key is looked up when displayed.
        /// </summary>
        public void UpdateUsing(bool aUsingInfo)
        {
            string usingString = aUsingInfo ? "GpsDiagnosticsScreen.UsingDataYes" : "GpsDiagnosticsScreen.UsingDataNo";
            UpdateValue((int)GpsValueType.Using, usingString);
        }
        #endregion // UpdateUsing Methods

        /// <summary>
        /// The port and baud rate are read from the device once, here; later changes reach the
        /// table only through UpdateComPort and UpdateBaudRate. The Using row starts with the No
        /// key, so it reads "no" until UpdateUsing is called.
        /// </summary>
        private void CreateDiagnostics()
        {
            string comPort = Device.Current.GpsComPort;
            string baudRate = Device.Current.GpsBaudRate.ToString();

            Add(new DiagnosticsDataRow((int)GpsValueType.Using, "GpsDiagnosticsScreen.UsingData", "GpsDiagnosticsScreen.UsingDataNo", true));
            Add(new DiagnosticsDataRow((int)GpsValueType.Status, "GpsDiagnosticsScreen.Status", string.Empty, true));
            Add(new DiagnosticsDataRow((int)GpsValueType.PDop, "GpsDiagnosticsScreen.PDop", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GpsValueType.ActiveSatellitesPrn, "GpsDiagnosticsScreen.ActiveSatellitesPrn", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GpsValueType.ActiveSatellitesSNR, "GpsDiagnosticsScreen.ActiveSatellitesSNR", string.Empty, false));
            Add(new DiagnosticsDataRow((int)GpsValueType.ComPort, "GpsDiagnosticsScreen.ComPort", comPort, false));
            Add(new DiagnosticsDataRow((int)GpsValueType.BaudRate, "GpsDiagnosticsScreen.BaudRate", baudRate, false));
        }

        /// <summary>
        /// Maps a reader state to a translation key; EstimatedPos and EstimatedPosExpired both map
        /// to EstimatedFix, and states not listed map to Unknown.
        /// </summary>
        private string GetGpsStateString(GpsReader.GpsState aGpsState)
        {
            switch (aGpsState)
            {
                #region GpsStatus.COMPortInvalid
                case GpsReader.GpsState.InvalidComPort:
                    return "GpsStatus.COMPortInvalid";
                #endregion // GpsStatus.COMPortInvalid

                #region GpsStatus.ReceivingNothing
                case GpsReader.GpsState.NoDataReceived:
                    return "GpsStatus.ReceivingNothing";
                #endregion // GpsStatus.ReceivingNothing

                #region GpsStatus.DataExpired
                case GpsReader.GpsState.DataExpired:
                    return "GpsStatus.DataExpired";
                #endregion // GpsStatus.DataExpired

                #region GpsStatus.NoSatelliteFix
                case GpsReader.GpsState.NoSatFix:
                    return "GpsStatus.NoSatelliteFix";
                #endregion // GpsStatus.NoSatelliteFix

                #region GpsStatus.EstimatedFix
                case GpsReader.GpsState.EstimatedPos:
                case GpsReader.GpsState.EstimatedPosExpired:
                    return "GpsStatus.EstimatedFix";
                #endregion // GpsStatus.EstimatedFix

                #region GpsStatus.2DSatelliteFix
                case GpsReader.GpsState.SatFix2DGood:
                    return "GpsStatus.2DSatelliteFix";
                #endregion // GpsStatus.2DSatelliteFix

                #region GpsStatus.3DSatelliteFix
                case GpsReader.GpsState.SatFix3DGood:
                    return "GpsStatus.3DSatelliteFix";
                #endregion // GpsStatus.3DSatelliteFix

                #region GpsStatus.Scanning
                case GpsReader.GpsState.Scanning:
                    return "GpsStatus.Scanning";
                #endregion // GpsStatus.Scanning

                #region GpsStatus.Unknown
                default:
                    return "GpsStatus.Unknown";
                    #endregion // GpsStatus.Unknown
            }
        }
    }
}
