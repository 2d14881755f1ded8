/*
 * Groups typed parameters into named sets shown as rows of a table: each row shows its type name
 * passed through the current locale's translations and sorts against other rows by that translated
 * text. Subclasses create their parameter objects in the constructor with an id, a translation key
 * and a default, add them to the shared Parameters collection, and keep them in fields so their
 * typed getters read each parameter's current Value. Two sets are defined here, one for
 * acknowledgement and retry timing and one for automatic plotting.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Core.Text;

namespace Zaltelio.Parameters
{
    /// <summary>
    /// Rows compare by translated name, so their sort order follows the active locale.
    /// </summary>
    public class ParameterTypesDataRow : TableDataRow, IComparable
    {
        #region Variable Declarations

        private string              iTypeName;
        private ParametersDataSource iParameters;

        #endregion

        #region Constructor and Properties

        /// <summary>
        /// Serves as a translation key in both GetTableData and CompareTo rather than as display
        /// text.
        /// </summary>
        public string TypeName
        {
            get { return iTypeName; }
            set { iTypeName = value; }
        }

        /// <summary>
        /// Replacing the collection does not change the subclass fields, so typed getters keep
        /// reading the parameter objects created in the constructor.
        /// </summary>
        public ParametersDataSource Parameters
        {
            get { return iParameters; }
            set { iParameters = value; }
        }



        /// <summary>
        /// Starts with an empty collection; subclasses fill it in their own constructors after this
        /// base call.
        /// </summary>
        public ParameterTypesDataRow(string aTypeName)
        {
            iTypeName = aTypeName;
            iParameters = new ParametersDataSource();
        }

        public int ParameterCount()
        {
            return iParameters.Count;
        }

        /// <summary>
        /// Empty in the base class; subclasses may override it.
        /// </summary>
        public virtual void InitCachedParameters()
        {
        }

        #endregion

        #region (Data) ParameterTypesDataRow.GetTableData()

        /// <summary>
        /// Produces a single text column holding the translated type name.
        /// </summary>
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection vRowCollection = new TableDataRowColumnCollection();

            string vColumnText = Locale.Current.Translations[iTypeName];

            vRowCollection.Add(new TableDataRowColumn(vColumnText, TableDataRowColumn.TableDataType.TEXT));

            return vRowCollection;

        }

        #endregion

        #region (Data) ParameterTypesDataRow.CompareTo()

        /// <summary>
        /// Null compares as equal (0); any non-null object that is not a ParameterTypesDataRow
        /// makes the cast throw InvalidCastException. Text is compared with
        /// Utility.CompareAlphaNumeric rather than plain ordinal comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                ParameterTypesDataRow vRow = (ParameterTypesDataRow)obj;

                string vFirstCompare = Locale.Current.Translations[iTypeName];
                string vSecondCompare = Locale.Current.Translations[vRow.TypeName];

                return Utility.CompareAlphaNumeric(vFirstCompare, vSecondCompare);
            }

            return 0;
        }

        #endregion

    }

    #region AckRetryParameters
    /// <summary>
    /// Timing and retry counts; values live in the parameter objects and the getters return their
    /// current Value.
    /// </summary>
    public class AckRetryParameters : ParameterTypesDataRow
    {
        private UInt16Parameter iRadioAckResponseTimeout;
        private UInt16Parameter iGprsAckResponseTimeout;
        private UInt16Parameter iMinRetryDelay;
        private ByteParameter   iMessageRetries;
        private ByteParameter   iNumRetrySlots;
        private ByteParameter   iGprsMaxRetries;
        
        public ushort RadioAckResponseTimeout  { get { return iRadioAckResponseTimeout.Value; } }
        public ushort GprsAckResponseTimeout   { get { return iGprsAckResponseTimeout.Value; } }
        public ushort MinRetryDelay            { get { return iMinRetryDelay.Value; ; } }
        public byte   MessageRetries           { get { return iMessageRetries.Value; }  }
        public byte   NumRetrySlots            { get { return iNumRetrySlots.Value; } }
        public byte   GprsMaxRetries           { get { return iGprsMaxRetries.Value; } }

        /// <summary>
        /// Each parameter is built with its id, a translation key and a default (for example 3000
        /// for the radio timeout), and the Add order sets its place in the collection.
        /// </summary>
        public AckRetryParameters() : base("ParametersType.AckRetry")
        {
            iRadioAckResponseTimeout    = new UInt16Parameter(ParameterIds.AckRetry_RadioAckResponseTimeout,        "Parameter.AckRetry.RadioAckTimeout", 3000);
            iGprsAckResponseTimeout     = new UInt16Parameter(ParameterIds.AckRetry_GprsAckResponseTimeout,         "Parameter.AckRetry.GprsAckTimeout", 6000);
            iMinRetryDelay              = new UInt16Parameter(ParameterIds.AckRetry_MinRetryDelay,         "Parameter.AckRetry.MinRetryDelay", 500);
            iMessageRetries             = new ByteParameter(ParameterIds.AckRetry_MessageRetries,          "Parameter.AckRetry.MessageRetries", 3);
            iNumRetrySlots              = new ByteParameter(ParameterIds.AckRetry_NumRetrySlots,           "Parameter.AckRetry.NumRetrySlots", 8);
            iGprsMaxRetries             = new ByteParameter(ParameterIds.AckRetry_GprsMaxRetries,          "Parameter.AckRetry.GprsMaxRetries", 1);

            this.Parameters.Add(iRadioAckResponseTimeout);
            this.Parameters.Add(iGprsAckResponseTimeout);
            this.Parameters.Add(iMinRetryDelay);
            this.Parameters.Add(iMessageRetries);
            this.Parameters.Add(iNumRetrySlots);
            this.Parameters.Add(iGprsMaxRetries);
        }
    }
    #endregion

    #region AutoPlotParameters
    public class AutoPlotParameters : ParameterTypesDataRow
    {
        #region Enumerations

        /// <summary>
        /// Values run from 0 (Off) to 7 in declaration order, combining distance, time and
        /// proximity triggers.
        /// </summary>
        public enum AutoPlotModeType : byte { Off, Distance, Time, DistanceAndTime, Proximity, DistanceAndProximity, TimeAndProximity, DistanceTimeAndProximity };

        #endregion

        /// <summary>
        /// The stored byte is cast directly, so the default of 6 reads as TimeAndProximity, while
        /// bytes above 7 yield unnamed enum values.
        /// </summary>
        public AutoPlotModeType AutoPlotMode           { get { return (AutoPlotModeType)iAutoPlotMode.Value; } }
        public byte MessageRetries                     { get { return iMessageRetries.Value; } }
        public byte CheckTime                          { get { return iCheckTime.Value; } }
        public short   RefreshTime                     { get { return iRefreshTime.Value; } }
        public long RefreshDistance                    { get { return iRefreshDistance.Value; } }
        public byte AfterBusyMode                      { get { return iAfterBusyMode.Value; } }
        public byte WaitCount                          { get { return iWaitCount.Value; } }
        public byte InvalidGpsWarnMode                 { get { return iInvalidGpsWarnMode.Value; } }
        public byte InvalidGpsWarnTime                 { get { return iInvalidGpsWarnTime.Value; } }
        public byte AutoPlotChangeCount                { get { return iAutoPlotChangeCount.Value; } }

        #region Variable Declarations

        private ByteParameter  iAutoPlotMode;
        private ByteParameter  iMessageRetries;
        private ByteParameter  iCheckTime;
        private Int16Parameter iRefreshTime;
        private Int64Parameter iRefreshDistance;
        private ByteParameter  iAfterBusyMode;
        private ByteParameter  iWaitCount;
        private ByteParameter  iInvalidGpsWarnMode;
        private ByteParameter  iInvalidGpsWarnTime;
        private ByteParameter  iAutoPlotChangeCount;

        #endregion

        /// <summary>
        /// Defaults are passed at construction; RefreshTime is an Int16 and RefreshDistance an
        /// Int64 parameter, unlike the byte fields.
        /// </summary>
        public AutoPlotParameters() : base("ParametersType.AutoPlot")
        {
            iAutoPlotMode          = new ByteParameter(ParameterIds.Autoplot_AutoPlotMode,         "Parameter.AutoPlot.Mode", 6);
            iMessageRetries        = new ByteParameter(ParameterIds.Autoplot_MessageRetries,       "Parameter.AutoPlot.MessageRetries", 2);
            iCheckTime             = new ByteParameter(ParameterIds.Autoplot_CheckTime,            "Parameter.AutoPlot.CheckTime", 5);
            iRefreshTime           = new Int16Parameter(ParameterIds.Autoplot_RefreshTime,         "Parameter.AutoPlot.RefreshTime", 900);
            iRefreshDistance       = new Int64Parameter(ParameterIds.Autoplot_RefreshDistance,     "Parameter.AutoPlot.RefreshDistance", 10000L);
            iAfterBusyMode         = new ByteParameter(ParameterIds.Autoplot_AfterBusyMode,        "Parameter.AutoPlot.AfterBusyMode", 1);
            iWaitCount             = new ByteParameter(ParameterIds.Autoplot_WaitCount,           "Parameter.AutoPlot.WaitCount", 6);
            iInvalidGpsWarnMode    = new ByteParameter(ParameterIds.Autoplot_InvalidGpsWarnMode,   "Parameter.AutoPlot.InvalidGpsWarnMode", 1);
            iInvalidGpsWarnTime    = new ByteParameter(ParameterIds.Autoplot_InvalidGpsWarnTime,   "Parameter.AutoPlot.InvalidGpsWarnTime", 2);
            iAutoPlotChangeCount   = new ByteParameter(ParameterIds.Autoplot_AutoPlotChangeCount,  "Parameter.AutoPlot.ChangeCount", 2);

            this.Parameters.Add(iAutoPlotMode);
            this.Parameters.Add(iMessageRetries);
            this.Parameters.Add(iCheckTime);
            this.Parameters.Add(iRefreshTime);
            this.Parameters.Add(iRefreshDistance);
            this.Parameters.Add(iAfterBusyMode);
            this.Parameters.Add(iWaitCount);
            this.Parameters.Add(iInvalidGpsWarnMode);
            this.Parameters.Add(iInvalidGpsWarnTime);
            this.Parameters.Add(iAutoPlotChangeCount);
        }
    }
    #endregion
}
