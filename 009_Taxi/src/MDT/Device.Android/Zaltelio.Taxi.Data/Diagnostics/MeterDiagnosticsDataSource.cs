using System;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Diagnostics
{
    /// <summary>
    /// Meter diagnostic data source.
    /// </summary>
    internal class MeterDiagnosticsDataSource : DiagnosticsDataSource
    {
        #region MeterValueType enum
        /// <summary>
        /// Values also set the row order, because rows are inserted sorted by type. Tariffs use
        /// FirstTariff (3) plus their id, so tariff 2 is type 5. Error is fixed at 1000 so tariff
        /// rows sort before it and the rows after it.
        /// </summary>
        private enum MeterValueType
        {
            /// <summary>Meter DLL Version</summary>
            DllVersion,
            /// <summary>Meter DLL Checksum</summary>
            DllChecksum,
            /// <summary>Meter Class</summary>
            Class,
            /// <summary>
            /// First Meter Tariff. Always number 3. You can derive the total number of tariffs on the meter, by the last diagnostic 
            /// (i.e. - the highest value type) and minus 2.
            /// </summary>
            FirstTariff,

            /// <summary>Last meter error encountered</summary>
            Error = 1000,
            
            /// <summary>Constant</summary>
            Constant,

            /// <summary>Vehicle identifier written by the Taxi if any</summary>
            VehicleId,
            /// <summary>Date set on the meter</summary>
            Date,
            /// <summary>Agent (Vehicle Inspection Authority) name</summary>
            AgentName,
            /// <summary>Agent (Vehicle Inspection Authority) address first line</summary>
            AgentAddressFirstLine,
        }
        #endregion // MeterValueType enum

        public string VehicleId
        {
            get { return iVehicleId; }
        }

        /// <summary>
        /// Holds the last value passed to UpdateVehicleId. It is empty until then.
        /// </summary>
        private string iVehicleId = string.Empty;

        public MeterDiagnosticsDataSource()
        {
        }

        public void UpdateDllVersion(string aVersion)
        {
            InsertValue((int)MeterValueType.DllVersion, "MeterDiagnostics.DllVersion", aVersion, false);
        }

        public void UpdateDllChecksum(uint aChecksum)
        {
            // X8 gives eight uppercase hex digits, for example 255 gives "000000FF".
            InsertValue((int)MeterValueType.DllChecksum, "MeterDiagnostics.DllChecksum", aChecksum.ToString("X8"), false);
        }

        public void UpdateConstant(double aPulsesPerMetre)
        {
            // G8 limits the constant to eight significant digits before the translated units.
            string constant = string.Format("{0:G8} {1}", aPulsesPerMetre, Locale.Current.Translations["MeterDiagnostics.ConstantUnits"]);
            InsertValue((int)MeterValueType.Constant, "MeterDiagnostics.Constant", constant, false);
        }

        public void UpdateClass(byte aClass, uint aChecksum)
        {
            int index = (int)MeterValueType.Class;
            string text = string.Format("{0} - {1:X8}", aClass, aChecksum);
            // Updates the row in place if it exists, otherwise inserts it in sorted position.
            // Repeated calls therefore never duplicate the Class row.
            if (!UpdateValue(index, text))
            {
                InsertValue(index, "MeterDiagnostics.Class", text, false);
                Update();
            }
        }

        public void UpdateTariff(byte aId, string aName, uint aChecksum)
        {
            // Each tariff gets its own row type, so tariffs with different ids never overwrite
            // each other.
            int index = (int)MeterValueType.FirstTariff + aId;
            string text = string.Format("{0} - {1:X8}", aName, aChecksum);
            if (!UpdateValue(index, text))
            {
                InsertValue(index, "MeterDiagnostics.Tariff", text, false);
                Update();
            }
        }

        public void UpdateCalibrationError(string aUntranslatedError)
        {
            InsertValue((int)MeterValueType.Error, "MeterDiagnostics.Calibration", aUntranslatedError, true);
        }
        
        public void UpdateVehicleId(string aVehicleId)
        {
            iVehicleId = aVehicleId;
            InsertValue((int)MeterValueType.VehicleId, "MeterDiagnostics.VehicleId", aVehicleId, false);
        }
        
        public void UpdateDate(DateTime aDate)
        {
            InsertValue((int)MeterValueType.Date, "MeterDiagnostics.Date", Locale.Current.ToDateTimeString(aDate), false);
        }
        
        public void UpdateAgent(string aAgentName, string aAgentAddress)
        {
            InsertValue((int)MeterValueType.AgentName, "MeterDiagnostics.AgentName", aAgentName, false);

            // Splits the address on '\n' and trims a trailing '\r', so LF and CRLF both work. For
            // example, "A\r\nB" gives rows 1005 "A" and 1006 "B". A null address throws.
            string[] lines = aAgentAddress.Split('\n');
            string name = "MeterDiagnostics.AgentAddress"; //shows on first line and no-where else
            for (int i = 0; i < lines.Length; i++)
            {
                int index = (int)MeterValueType.AgentAddressFirstLine + i;
                // Only the first line carries the label. Later lines get an empty name.
                InsertValue(index, name, lines[i].TrimEnd('\r'), false);
                name = string.Empty;
            }
        }
    }
}
