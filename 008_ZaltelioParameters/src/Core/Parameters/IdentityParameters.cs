/*
 * Exposes the unit's identity values; where the device security data supplies a country or system
 * id, that value is used and the stored parameter is only a fallback.
 */
using System;
using Zaltelio.Data;
using Zaltelio.OperatingSystems;
using System.Text;
using Zaltelio.Locales;

namespace Zaltelio.Parameters
{
	public class IdentityParameters : ParameterTypesDataRow
	{
		private UInt16Parameter iMdtId;
		private UInt16Parameter iSystemId;
		private UInt16Parameter iLanguageCode;
		private ByteParameter iTimeZone;

		#region Properties

		public Encoding LanguageEncoding
		{
			get { return Locale.Current.Encoding; }
		}

		public CountryCode CountryCode
		{
			get
			{
				CountryCode lCountry = DeviceSecurity.Current.Country;
				// Unknown from the device falls back to the stored language code cast to
				// CountryCode, which defaults to UnitedKingdom.
				if (lCountry == CountryCode.Unknown)
					return (CountryCode)iLanguageCode.Value;
				return lCountry;
			}
		}

		public UInt16 MdtId
		{
			get { return iMdtId.Value; }
			// The only writable property in this class; the value goes straight into the
			// parameter.
			set { iMdtId.Value = value; }
		}

		public UInt16 SystemId
		{
			get 
			{ 
				UInt16 lSystemId = DeviceSecurity.Current.SystemId;
				// A device system id of 0 means none is set, so the stored parameter (default 1)
				// is returned; any nonzero device id replaces it.
				return lSystemId == 0? iSystemId.Value: lSystemId;
			}
		}

		public Byte TimeZone
		{
			get { return iTimeZone.Value; }
		}

		#endregion

		public IdentityParameters()
			: base(ParametersType.Identity)
		{
			iMdtId = new UInt16Parameter(ParameterIds.Identity_MdtId, "Parameter.Identity.MdtId", 9999, true);
			iSystemId = new UInt16Parameter(ParameterIds.Identity_SystemId, "Parameter.Identity.SystemId", 1, true);
			iLanguageCode = new UInt16Parameter(ParameterIds.Identity_LanguageCode, "Parameter.Identity.LanguageCode", (ushort)CountryCode.UnitedKingdom);
			iTimeZone = new ByteParameter(ParameterIds.Identity_TimeZone, "Parameter.Identity.TimeZone", 0);

      Parameters.Add(iMdtId);
      Parameters.Add(iSystemId);
      Parameters.Add(iLanguageCode);
      Parameters.Add(iTimeZone);
		}
	}
}
