/*
 * Keeps a vehicle's calibration from two signed sources. The cradle data is read and written
 * through the metrology client, and the head data is kept in a secure-storage file. Initialise
 * must supply a client first; until then GetCalibration returns null and the write and
 * cradle-erase methods return NotInitialised, though EraseHead works without it. Raw cradle bytes
 * are cached after the first read and cleared on every cradle write, so the next verification
 * rereads them. GetCalibration verifies head data against the verified cradle data, falls back to
 * cradle-only calibration, and records whether any calibration resulted.
 */
using System;

using Zaltelio.Metrology;
using Zaltelio.Metrology.Storage;

namespace Zaltelio.Metrology.Calibration
{
    internal class CalibrationStorage
    {
        /// <summary>
        /// Single shared instance, so every caller shares the cached cradle bytes and the
        /// CalibrationExists flag.
        /// </summary>
        public static CalibrationStorage Instance = new CalibrationStorage();

        const string KFilename = "Calibration";
        const byte KEepromBlank = 0xff;

        IMetrologyClient iMetrologyClient;
        /// <summary>
        /// Cached raw cradle bytes; null means the next ReadAndVerifyCradle fetches them from the
        /// client again.
        /// </summary>
        byte[] iCradleSignedData;
        /// <summary>
        /// Updated only by GetCalibration, so it is false until that method has produced a
        /// calibration.
        /// </summary>
        bool iCalibrationExists;

        public bool CalibrationExists { get { return iCalibrationExists; } }

        public void Initialise(IMetrologyClient aMetrologyClient)
        {
            iMetrologyClient = aMetrologyClient;
        }

        /// <summary>
        /// Return a new VehicleCalibration object.
        /// </summary>
        public VehicleCalibration GetCalibration()
        {
            VehicleCalibration calibration = null;

            if (iMetrologyClient != null)
            {
                byte[] headSignedData = null;

                try
                {
                    // A read failure such as a missing file is swallowed and leaves headSignedData
                    // null, so only the cradle-only fallback below can apply.
                    headSignedData = SecureStorage.ReadFile(KFilename);
                }
                catch (Exception)
                {
                }

                CalibrationError error;
                UInt64 cradleId = iMetrologyClient.GetCradleId();
                // The cradle is verified even without head data, because it is needed both to
                // check the head data and as the fallback; the error set here is not returned.
                CalibrationData cradle = ReadAndVerifyCradle(cradleId, out error);

                if (headSignedData != null)
                {
                    byte[] headId = iMetrologyClient.GetHeadId();
                    // A head verification that yields null lets the cradle-only default below take
                    // over.
                    calibration = CalibrationVerifier.Verify(headId, headSignedData, cradle, false, cradleId, out error);
                }

                if (calibration == null && cradle != null)
                {
                    // Default calibration from cradle data (head data will be blank)
                    calibration = new VehicleCalibration(cradle, null);
                }

                iCalibrationExists = calibration != null;
            }

            return calibration;
        }


        /// <summary>
        /// Write cradle calibration data.
        /// </summary>
        /// <returns>status message</returns>
        public CalibrationError WriteCradle(byte[] aCradleSignedData)
        {
            CalibrationError error = CalibrationError.NotInitialised;

            if (iMetrologyClient != null)
            {
                ulong id = iMetrologyClient.GetCradleId();
                // Only the error from verification is used; data is written only when it verifies
                // against this cradle's id.
                CalibrationVerifier.Verify(id, aCradleSignedData, out error);

                if (error == CalibrationError.None)
                {
                    error = WriteCradleData(aCradleSignedData);
                }
            }

            return error;
        }


        /// <summary>
        /// Write cradle data with blank data.
        /// </summary>
        public CalibrationError EraseCradle()
        {
            CalibrationError error = CalibrationError.NotInitialised;

            if (iMetrologyClient != null)
            {
                // 32 blank bytes; if these fail verification on a later read, IsBlank reports them
                // as blank and ReadAndVerifyCradle stops without rereading.
                byte[] signedData = new byte[32];
                for (int c = 0; c < signedData.Length; c++)
                {
                    signedData[c] = KEepromBlank;
                }

                error = WriteCradleData(signedData);
            }

            return error;
        }


        /// <summary>
        /// Write head calibration data.
        /// </summary>
        /// <returns>status message</returns>
        public CalibrationError WriteHead(byte[] aHeadSignedData)
        {
            CalibrationError error = CalibrationError.NotInitialised;

            if (iMetrologyClient != null)
            {
                UInt64 cradleId = iMetrologyClient.GetCradleId();
                // Head data can be stored only while the cradle data verifies; otherwise the
                // cradle's error is returned unchanged.
                CalibrationData cradle = ReadAndVerifyCradle(cradleId, out error);

                if (error == CalibrationError.None)
                {
                    byte[] headId = iMetrologyClient.GetHeadId();
                    CalibrationVerifier.Verify(headId, aHeadSignedData, cradle, true, cradleId, out error);

                    if (error == CalibrationError.None)
                    {
                        try
                        {
                            // Written only after verifying against the cradle; any storage
                            // exception becomes FileError.
                            SecureStorage.WriteFile(KFilename, aHeadSignedData);
                        }
                        catch (Exception)
                        {
                            error = CalibrationError.FileError;
                        }
                    }
                }
            }

            return error;
        }


        /// <summary>
        /// Delete head calibration data.
        /// </summary>
        public CalibrationError EraseHead()
        {
            try
            {
                // Needs no client, so it works before Initialise.
                SecureStorage.DeleteFile(KFilename);
                return CalibrationError.None;
            }
            catch (Exception)
            {
                return CalibrationError.FileError;
            }
        }


        /// <summary>
        /// Read and verify the cradle calibration data, making up to three attempts
        /// </summary>
        private CalibrationData ReadAndVerifyCradle(UInt64 aCradleId, out CalibrationError aError)
        {
            // Makes at most three verifications. A failure on data that is not blank clears the
            // cache so the next pass rereads it; blank data returns null after the first failure.
            // For example, three corrupt reads give null with the error from the third Verify.
            int attempt = 0;
            while (true)
            {
                if (iCradleSignedData == null)
                {
                    iCradleSignedData = iMetrologyClient.ReadCradleData();
                }

                CalibrationData cradle = CalibrationVerifier.Verify(aCradleId, iCradleSignedData, out aError);
                if (cradle != null)
                {
                    return cradle;
                }
                else
                {
                    attempt++;
                    if (attempt >= 3)
                    {
                        return null;
                    }
                    else
                    {
                        if (IsBlank(iCradleSignedData))
                        {
                            return null;
                        }
                        else
                        {
                            // Clearing the cache forces a fresh read from the client on the next
                            // loop pass.
                            iCradleSignedData = null;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Write data to cradle eeprom and reset cached (static) copy
        /// </summary>
        private CalibrationError WriteCradleData(byte[] aData)
        {
            // Cleared before writing, so even a failed write makes the next read come from the
            // client.
            iCradleSignedData = null;

            if (!iMetrologyClient.WriteCradleData(aData))
                return CalibrationError.WriteFailed;

            return CalibrationError.None;
        }


        /// <summary>
        /// Return TRUE if byte array is blank rather than corrupt
        /// </summary>
        private bool IsBlank(byte[] aData)
        {
            // Null data, or data shorter than 32 bytes, counts as blank.
            if (aData != null && aData.Length >= 32)
            {
                int blankZeroCount = 0;
                for (int i = 0; i < 32; i++)
                {
                    if (aData[i] == KEepromBlank)
                        blankZeroCount++;
                }

                // Blank means at least 21 of the first 32 bytes hold the blank value; with 20 such
                // bytes the data is treated as corrupt and returns false.
                if (blankZeroCount < 21)
                    return false;
            }

            return true;
        }
    }
}
