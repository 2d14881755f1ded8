using System;
using System.Security.Cryptography;

namespace Zaltelio.Metrology.Storage
{
    internal class Signature
    {
        public static byte[] Sign(byte[] aUnsignedData)
        {
            Initialise();
            byte[] hash = iHashAlgorithm.ComputeHash(aUnsignedData);
            byte[] signature = iRsa.SignHash(hash, null);
            byte[] signedData = new byte[aUnsignedData.Length + signature.Length];
            Buffer.BlockCopy(aUnsignedData, 0, signedData, 0, aUnsignedData.Length);
            Buffer.BlockCopy(signature, 0, signedData, aUnsignedData.Length, signature.Length);
            return signedData;
        }

        public static bool Verify(byte[] aSignedData, int aSignatureOffset)
        {
            Initialise();
            byte[] hash = iHashAlgorithm.ComputeHash(aSignedData, 0, aSignatureOffset);
            byte[] signature = new byte[aSignedData.Length - aSignatureOffset];
            Buffer.BlockCopy(aSignedData, aSignatureOffset, signature, 0, signature.Length);
            if (iRsa.VerifyHash(hash, null, signature))
            {
                return true;
            }
            return false;
        }

        private static void Initialise()
        {
            if (iHashAlgorithm == null)
            {
                iHashAlgorithm = new SHA1CryptoServiceProvider();
            }
            if (iRsa == null)
            {
                CspParameters cspParameters = new CspParameters(1);
                cspParameters.KeyContainerName = "Zaltelio.Metrology";
                cspParameters.KeyNumber = 2;
                iRsa = new RSACryptoServiceProvider(768,cspParameters);
                iRsa.ImportCspBlob(KRsaKey);
            }
        }
        // Placeholder for the RSA private key blob
        private static readonly byte[] KRsaKey = new byte[]
        {
            0x00
        };
        private static SHA1 iHashAlgorithm;
        private static RSACryptoServiceProvider iRsa;        
    }
}
