/*
 * Checks RSA signatures on cradle and vehicle calibration blobs against the embedded public key,
 * and returns the parsed calibration object only when its signature verifies. Both Verify
 * overloads first call Initialise, which creates the SHA1 hasher and RSA provider once in static
 * fields that every later call reuses. The cradle result is passed into the vehicle overload as
 * aCradleData. Each overload hashes a signed prefix of its blob together with an identifier, then
 * checks the remaining bytes as the signature. Results come back through an out parameter, and
 * caught exceptions are printed to debug output.
 */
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
        {
            0x06, 0x02, 0x00, 0x00, 0x00, 0xa4, 0x00, 0x00, 0x52, 0x53, 0x41, 0x31, 0x00, 0x03, 0x00, 0x00,
            0x01, 0x00, 0x01, 0x00, 0xf3, 0xcc, 0x7d, 0xe3, 0xc6, 0x42, 0xee, 0x9c, 0x07, 0x76, 0x2a, 0xbc,
            0xc0, 0x90, 0xeb, 0x1f, 0xf7, 0x71, 0xfa, 0x53, 0x17, 0x1b, 0xde, 0x12, 0xed, 0xfb, 0x80, 0xb4,
            0xc2, 0x42, 0x85, 0x86, 0x37, 0xbe, 0x2e, 0x6f, 0x28, 0x37, 0x54, 0x13, 0x29, 0xeb, 0x94, 0xd9,
            0x74, 0x18, 0x43, 0xa9, 0x8f, 0x0c, 0x5f, 0x08, 0x3c, 0x1c, 0x6f, 0xb8, 0x40, 0x99, 0x97, 0x9b,
            0xfd, 0xb5, 0x75, 0xa1, 0xbb, 0x21, 0xdc, 0xb6, 0xa1, 0xe1, 0xf4, 0x37, 0xa0, 0xa4, 0x4b, 0x53,
            0x38, 0x59, 0x8b, 0x5d, 0x72, 0xc0, 0x57, 0x78, 0x95, 0xdb, 0x39, 0x1f, 0x3d, 0xaf, 0xe9, 0x03,
            0xed, 0xda, 0xa9, 0xbc
        };
       
        /// <summary>
        /// Created by Initialise on the first call to either Verify and shared by every call after
        /// that.
        /// </summary>
        static SHA1 iHashAlgorithm;
        static RSACryptoServiceProvider iRsa;

        /// <summary>
        /// Verifies the cradle's calibration data.
        /// </summary>
        public static CalibrationData Verify(UInt64 aCradleId, Byte[] aCradleSignedData, out CalibrationError aError)
        {
            // Must run before the fields are used, because both stay null until the first call.
            Initialise();

            // A failed parse, a failed IsValid or any exception all leave this value, because only
            // the two outcomes below overwrite it.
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
                        // The hash covers the first 32 bytes of the blob followed by the cradle
                        // id, which BinaryWriter writes as 8 little-endian bytes, so the signature
                        // is tied to one cradle.
                        writer.Write(aCradleSignedData, 0, 32);
                        writer.Write(aCradleId);
                    }

                    // ToArray still returns the bytes after the writer has closed the stream, and
                    // the array is 40 bytes long.
                    Byte[] expectedHash = iHashAlgorithm.ComputeHash(stream.ToArray());
                 
                    // Every byte after the first 32 is the signature, so a 128-byte blob yields 96
                    // signature bytes. A blob shorter than 32 bytes throws and the result stays
                    // CorruptData.
                    signedData = new Byte[aCradleSignedData.Length - 32];
                    System.Buffer.BlockCopy(aCradleSignedData, 32, signedData, 0, signedData.Length);

                    if (iRsa.VerifyHash(expectedHash, null, signedData))
                    {
                        aError = CalibrationError.None;
                        return data;
                    }
                }
                // Reached only when the parsed data was valid but the signature did not match.
                aError = CalibrationError.BadSignature;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(ex.Message);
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
                        // The layout is a 4-byte length, then that many bytes of vehicle
                        // calibration, then the signature.
                        Int32 length = reader.ReadInt32();
                        VehicleCalibration head = new VehicleCalibration(aCradleData, reader.ReadBytes(length));

                        // The IsValid check runs only when aValidate is set. Otherwise the head is
                        // returned once its signature verifies.
                        if (aValidate && !head.IsValid(aCradleId))
                        {
                            return null;
                        }

                        // The stream position after the read is 4 plus the number of bytes
                        // actually read, and everything before it is covered by the signature.
                        Int32 readBytes = (Int32)stream.Position;

                        // The head id is appended to the signed prefix. For example, a length of
                        // 100 and an 8-byte id give 104 + 8 = 112 hashed bytes.
                        Byte[] headSignedBlock = new Byte[readBytes + aHeadId.Length];
                        System.Buffer.BlockCopy(aHeadSignedData, 0, headSignedBlock, 0, readBytes);
                        System.Buffer.BlockCopy(aHeadId, 0, headSignedBlock, readBytes, aHeadId.Length);
                        
                        Byte[] expectedHead = iHashAlgorithm.ComputeHash(headSignedBlock);

                        // All bytes after the calibration data are treated as the signature.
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
                System.Diagnostics.Debug.Print(ex.Message);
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
                // No key container on this platform: the key is imported into a plain provider
                iRsa = new RSACryptoServiceProvider(768);
                // Replaces the generated 768-bit key with the embedded blob, whose public part is
                // enough for VerifyHash.
                iRsa.ImportCspBlob(KRsaPublicKey);
            }
        }
    }
}
