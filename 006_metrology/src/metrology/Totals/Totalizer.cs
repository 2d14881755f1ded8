using System;
using System.IO;
using Zaltelio.Metrology.Storage;

namespace Zaltelio.Metrology.Totals
{
    /// <summary>
    /// Singleton class to support storage of secure totaliser data
    /// </summary>
    internal class Totaliser
    {
        #region Construction
        /// <summary>
        /// Construction. Singleton pattern : class has one static instance.
        /// </summary>
        public Totaliser()
        {
        }
        #endregion
        #region API
        /// <summary>
        /// Load and authenticate persistent totals data.
        /// </summary>
        /// <param name="aMetrologyClient">Client for logging, or null to
        /// suppress logging.</param>
        /// <param name="aTotalizer">Optional ITotalizer interface of client.</param>
        /// <returns>True iif successful.</returns>
        public bool Initialise(IMetrologyClient aMetrologyClient, ITotalizer aTotalizer)
        {
            // Stored before loading so that failures below can be logged.
            iMetrologyClient = aMetrologyClient;

            try
            {
                byte[] signedData = SecureStorage.ReadFile(KFilename);
                if (signedData != null)
                {
                    using (MemoryStream memoryStream = new MemoryStream(signedData))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                        {
                            // Layout: an Int32 length and the accounting totals, then an Int32
                            // length and the shift totals. Save writes the same order.
                            int count = binaryReader.ReadInt32();
                            iTotals = new SecureTotals(binaryReader.ReadBytes(count));
                            count = binaryReader.ReadInt32();
                            iShiftTotals = new SecureTotals(binaryReader.ReadBytes(count));
                            // Verify receives the whole buffer and the offset where the two
                            // length-prefixed blocks end.
                            if (Signature.Verify(signedData, (int)memoryStream.Position))
                            {
                                return true;
                            }                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or parse error, like a failed verification, falls through to rebuilding
                // the totals.
                if (iMetrologyClient != null)
                {
                    iMetrologyClient.Log("Load totals failed: " + e.Message);
                }
            }

            // Restore totals from existing metering data
            if (aTotalizer != null)
            {
                // Any values loaded from a file that failed verification are overwritten here, so
                // they are never used.
                iTotals = new SecureTotals(aTotalizer.GetTotals(false));
                iShiftTotals = new SecureTotals(aTotalizer.GetTotals(true));   
            }
            else
            {
                // Without a client totalizer, both sets start from new empty totals.
                iTotals = new SecureTotals();
                iShiftTotals = new SecureTotals();
            }
            // The result reports whether the rebuilt totals were saved. True does not mean the
            // stored file was loaded.
            return Save();
        }

        /// <summary>
        /// Sign and store persistent totals data.
        /// </summary>
        /// <returns>True iif successful.</returns>
        public bool Save()
        {
            try
            {
                // Serialize totals data to single block
                byte[] totalsData = iTotals.ToBytes();
                byte[] shiftTotalsData = iShiftTotals.ToBytes();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                    {
                        // The order and length prefixes must match the reads in Initialise.
                        binaryWriter.Write(totalsData.Length);
                        binaryWriter.Write(totalsData);
                        binaryWriter.Write(shiftTotalsData.Length);
                        binaryWriter.Write(shiftTotalsData);
                    }
                    byte[] unsignedData = memoryStream.ToArray();

                    // Sign it and write it to the persistent store
                    byte[] signedData = Signature.Sign(unsignedData);
                    SecureStorage.WriteFile(KFilename, signedData);

                    return true;
                }
            }
            catch (Exception e)
            {
                // On failure the in-memory totals are kept and only false is returned.
                if (iMetrologyClient != null)
                {
                    iMetrologyClient.Log("Save totals failed: " + e.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Get totals (shift or accounting)
        /// </summary>
        /// <param name="aShift">True for shift totals, false for accounting
        /// totals.</param>
        /// <returns>Totals.</returns>
        public ITotals GetTotals(bool aShift)
        {
            if (!aShift)
            {
                // Returns the live object, so later additions show through the returned reference.
                return iTotals;
            }

            return iShiftTotals;
        }

        /// <summary>
        /// Add hired event to totals.
        /// </summary>
        public void AddHiring()
        {
            // Both sets change in memory only, since nothing here calls Save. The client is
            // notified after both updates, with the shift totals passed first.
            iTotals.AddHiring();
            iShiftTotals.AddHiring();
            if (iMetrologyClient != null) iMetrologyClient.OnTotalsChanged(TotalsItem.NumberOfHirings, iShiftTotals, iTotals);
        }

        /// <summary>
        /// Add to total fare input.
        /// </summary>
        /// <param name="aFare">Fare in whole cents.</param>
        public void AddFare(UInt64 aFare)
        {
            // Shift totals are updated before the accounting totals here, the reverse of
            // AddHiring. The client is notified only after both have changed.
            iShiftTotals.AddFare(aFare);
            iTotals.AddFare(aFare);
            if (iMetrologyClient != null) iMetrologyClient.OnTotalsChanged(TotalsItem.Fares, iShiftTotals, iTotals);
        }

        /// <summary>
        /// Add to total extras input.
        /// </summary>
        /// <param name="aExtras">Extras in whole cents.</param>
        public void AddExtras(UInt64 aExtras)
        {
            iShiftTotals.AddExtras(aExtras);
            iTotals.AddExtras(aExtras);
            if (iMetrologyClient != null) iMetrologyClient.OnTotalsChanged(TotalsItem.Extras, iShiftTotals, iTotals);
        }

        /// <summary>
        /// Add hired distance.
        /// </summary>
        /// <param name="aDistance">Distance in mm.</param>
        public void AddHiredDistance(UInt64 aDistance)
        {
            iTotals.AddHiredDistance(aDistance);
            iShiftTotals.AddHiredDistance(aDistance);
            if (iMetrologyClient != null) iMetrologyClient.OnTotalsChanged(TotalsItem.HiredDistance, iShiftTotals, iTotals);
        }

        /// <summary>
        /// Add not hired distance.
        /// </summary>
        /// <param name="aDistance">Distance in mm.</param>
        public void AddNotHiredDistance(UInt64 aDistance)
        {
            iTotals.AddNotHiredDistance(aDistance);
            iShiftTotals.AddNotHiredDistance(aDistance);
            if (iMetrologyClient != null) iMetrologyClient.OnTotalsChanged(TotalsItem.NotHiredDistance, iShiftTotals, iTotals);
        }

        /// <summary>
        /// Reset shift totals.
        /// </summary>
        /// <returns>Shift totals.</returns>
        public ITotals ResetShiftTotals()
        {
            // The reset is saved immediately. The shift totals are returned whether or not Save
            // succeeded.
            iShiftTotals.Reset();
            Save();
            return iShiftTotals;
        }

        #endregion
        #region Constants
        const string KFilename = "Totals";
        #endregion        
        #region Object storage
        //
        // Singleton object
        //
        public static Totaliser Instance = new Totaliser();
        #endregion
        #region Members
        private IMetrologyClient iMetrologyClient;
        private SecureTotals iTotals;
        private SecureTotals iShiftTotals;
        #endregion
    }
}
