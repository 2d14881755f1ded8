using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Zaltelio.Metrology.Calibration
{
    /// <summary>
    /// Verifies the authenticity of the calibration data and the vehicle signature block.
    /// </summary>
    class CalibrationVerifier
    {
        /// <summary>
        /// Public key blob of the calibration signer.
        /// </summary>
        static readonly Byte[] KRsaPublicKey = new Byte[] 
        { 0, 0, 0, 0, 0, 0, 0, 0
        };
       
        static SHA1 iHashAlgorithm;
        static RSACryptoServiceProvider iRsa;

        /// <summary>
        /// Verifies the cradle's calibration data.
        /// </summary>
        public static CalibrationData Verify(UInt64 aCradleId, Byte[] aCradleSignedData, out CalibrationError aError)
        {
            Initialise();

            aError = CalibrationError.CorruptData;

            Byte[] signedData;

            try
            {
                CalibrationData data = new CalibrationData(aCradleSignedData);
                
                if (!data.IsValid())
                {
                    return null;
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(aCradleSignedData, 0, 32);
                        writer.Write(aCradleId);
                    }

                    Byte[] expectedHash = iHashAlgorithm.ComputeHash(stream.ToArray());
                 
                    signedData = new Byte[aCradleSignedData.Length - 32];
                    System.Buffer.BlockCopy(aCradleSignedData, 32, signedData, 0, signedData.Length);

                    if (iRsa.VerifyHash(expectedHash, null, signedData))
                    {
                        aError = CalibrationError.None;
                        return data;
                    }
                }
                aError = CalibrationError.BadSignature;
            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Verifies the given vehicles calibration data, with respect to the cradle's calibration data.
        /// </summary>
        public static VehicleCalibration Verify(Byte[] aHeadId, Byte[] aHeadSignedData, CalibrationData aCradleData, Boolean aValidate, UInt64 aCradleId, out CalibrationError aError)
        {
            Initialise();

            aError = CalibrationError.CorruptData;
            try
            {
                using (MemoryStream stream = new MemoryStream(aHeadSignedData))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        Int32 length = reader.ReadInt32();
                        VehicleCalibration head = new VehicleCalibration(aCradleData, reader.ReadBytes(length));

                        if (aValidate && !head.IsValid(aCradleId))
                        {
                            return null;
                        }

                        Int32 readBytes = (Int32)stream.Position;

                        Byte[] headSignedBlock = new Byte[readBytes + aHeadId.Length];
                        System.Buffer.BlockCopy(aHeadSignedData, 0, headSignedBlock, 0, readBytes);
                        System.Buffer.BlockCopy(aHeadId, 0, headSignedBlock, readBytes, aHeadId.Length);
                        
                        Byte[] expectedHead = iHashAlgorithm.ComputeHash(headSignedBlock);

                        Byte[] signedData = new Byte[aHeadSignedData.Length - readBytes];
                        System.Buffer.BlockCopy(aHeadSignedData, readBytes, signedData, 0, signedData.Length);

                        if (iRsa.VerifyHash(expectedHead, null, signedData))
                        {
                            aError = CalibrationError.None;
                            return head;
                        }
                        aError = CalibrationError.BadSignature;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Initialises the SHA1 hashing and RSA algorithm objects.
        /// </summary>
        static void Initialise()
        {
            if (iHashAlgorithm == null)
            {
                iHashAlgorithm = new SHA1CryptoServiceProvider();
            }

            if (iRsa == null)
            {
                CspParameters csp = new CspParameters(1);
                csp.KeyContainerName = "MeterCalibrator";
                csp.KeyNumber = 2;
                iRsa = new RSACryptoServiceProvider(768, csp);
                iRsa.ImportCspBlob(KRsaPublicKey);
            }
        }
    }
}
