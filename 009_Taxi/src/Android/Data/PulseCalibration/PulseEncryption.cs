/*
 * Wraps platform routines that pack a pulses-per-metre value and a unique id into a 33-byte block
 * and read it back.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	public class PulseEncryption
	{
		private enum PulseCalibrationError
		{
			None = 0,
			CradleId,
			HashMissMatch,
			UnexpectedValidateException,
			ZeroPulsesPerMeter
		}

		/// <summary>
		/// Returns the value only when validation reports no error and the value is positive;
		/// otherwise -1.0.
		/// </summary>
		public static double Decrypt(byte[] aData)
		{
			PulseCalibrationError error = (PulseCalibrationError)OpSystem.Current.ValidatePulseCalibrationData(aData);
			if (error == PulseCalibrationError.None)
			{
				double pulsesPerMetre = OpSystem.Current.ReadPulsesPerMetre(aData);
				if (pulsesPerMetre > 0.0)
				{
					return pulsesPerMetre;
				}
			}
			return -1.0;
		}

		public static byte[] Encrypt(ulong aUniqueId, double aPulsesPerMetre)
		{
			const int KSize = 33;
			byte[] data = new byte[KSize];
			OpSystem.Current.CreatePulseCalibrationData(aUniqueId, aPulsesPerMetre, data);

			return data;
		}
	}
}
