/*
 * Reads a binary tariff timetable: a header whose flag word sets the charging method and distance
 * display, weekly switch times, tariff summaries and an optional trailing checksum. Create checks
 * the meter class and compliance, then picks a tariff from the time of week or a forced ID. The
 * object then tracks the scheduled, current and wanted tariff IDs, cycles through manual tariffs,
 * and gives a CRC over the settings that matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zaltelio.Metrology.Calibration;
using Zaltelio.Metrology.Storage;

namespace Zaltelio.Metrology.Tariffs
{
	public class TariffTimetable
	{
		private const int MinutesPerHour = 60;
		private const int HoursPerDay = 24;
		private const int DaysPerWeek = 7;
		private const int MinutesPerDay = MinutesPerHour * HoursPerDay;
		private const int MinutesPerWeek = MinutesPerDay * DaysPerWeek;
		/// <summary>
		/// Sentinel returned by lookups that find nothing and used as the starting value of every
		/// tariff ID.
		/// </summary>
		public const byte KInvalidTariffId = 255;
		public const byte KFixedPriceTariffId = 254;
		public const uint KFixedPriceNone = 0xFFFFFFFF;

		private const int KDaysInMarch = 31;
		private const int KDaysInOctober = 31;
		private const int KMonthMarch = 3;
		private const int KMonthOctober = 10;

		public enum ChargingMethods : byte
		{
			DistanceOnly = 0,
			DistanceAndTime = 1,
			DistanceOrWaitingTime = 2,
			TimeOnly = 3
		}

		public enum DistanceDisplays : byte
		{
			None = 0,
			Miles = 1,
			Kilometres = 2,
			Tenths = 3
		}

		/// <summary>
		/// ChargingMethodLsb and ChargingMethodMsb form a two-bit field decoded in ParseMeterFlags;
		/// bits 12 and 14 have no member here.
		/// </summary>
		private enum MeterFlagBits : ushort
		{
			ValidGpsDistance			= 1 << 0,
			InvalidGpsDistance			= 1 << 1,
			WaitingTimeAsDistance		= 1 << 2,
			WaitingTimeAsAdditionalCost	= 1 << 3,
			ChargingMethodLsb			= 1 << 4,
			ChargingMethodMsb			= 1 << 5,
			ShowWaitingIndicator		= 1 << 6,
			ShowEstimationIndicator		= 1 << 7,
			ShowDistance				= 1 << 8,
			UseMiles					= 1 << 9,
			UseElapsedTime				= 1 << 10,
			ManualTariffWhenHired		= 1 << 11,
			NonProgressiveTariffing		= 1 << 13,
			WelmecCompliant				= 1 << 15
		}

		private byte iMeterClass;
		private byte iRevision;
		private ChargingMethods iChargingMethod;
		private DistanceDisplays iDistanceDisplay;
		private MeterFlagBits iMeterFlags;
		private ushort iRefreshTime;

		private byte iTimetableEntries;
		private byte iManualEntries;

		private List<TariffTime> iTariffTimes;
		private List<TariffSummary> iTariffSummaries;
		/// <summary>
		/// Distinct IDs in the order first met: timetable entries first, then summaries that are
		/// manual or fixed price.
		/// </summary>
		private List<byte> iUsedTariffs;

		/// <summary>
		/// Null when the stream ends without the four trailing bytes; CalulateChecksum then leaves
		/// it out.
		/// </summary>
		private uint? iTimetableChecksum;

		/// <summary>
		/// The scheduled ID from RefreshTimetableTariff, set apart from the one in use so
		/// IsManualTariff can compare them.
		/// </summary>
		private byte iCurrentTariffId;
		private byte iTimetableTariffId;
		private byte iWantedTariffId;
		private bool iIsManualTariff;

		private byte[] iRawData;

		public byte CurrentTariffId
		{
			get { return iCurrentTariffId; }
		}

		public byte TimetableTariffId
		{
			get { return iTimetableTariffId; }
		}

		public byte WantedTariffId
		{
			get { return iWantedTariffId; }
			set { iWantedTariffId = value; }
		}

		public string CurrentTariffName
		{
			get
			{
				var index = FindTariffSummaryIndex(iCurrentTariffId);
				if (index >= 0)
				{
					return iTariffSummaries[index].Name;
				}
				return string.Empty;
			}
		}

		public byte MeterClass
		{
			get { return iMeterClass; }
		}

		public byte Revision
		{
			get { return iRevision; }
		}

		public ChargingMethods ChargingMethod
		{
			get { return iChargingMethod; }
		}

		public DistanceDisplays DistanceDisplay
		{
			get { return iDistanceDisplay; }
		}

		public bool ShowWaitingIndicator
		{
			get { return (iMeterFlags & MeterFlagBits.ShowWaitingIndicator) != 0; }
		}

		public bool ShowEstimationIndicator
		{
			get { return (iMeterFlags & MeterFlagBits.ShowEstimationIndicator) != 0; }
		}

		public ushort RefreshTime
		{
			get { return iRefreshTime; }
		}

		public byte TimetableEntries
		{
			get { return iTimetableEntries; }
		}

		public byte ManualEntries
		{
			get { return iManualEntries; }
		}

		public bool ManualTariffChangeEnabled
		{
			// True when a summary other than the current one can be chosen by the manual cycle.
			get { return GetNextManualTariffIndex() != -1; }
		}

		public bool IsManualTariff
		{
			get { return iIsManualTariff; }
		}

		public bool InvalidGpsDistance
		{
			get { return (iMeterFlags & MeterFlagBits.InvalidGpsDistance) != 0; }
		}

		public bool WaitingTimeAsDistance
		{
			get { return (iMeterFlags & MeterFlagBits.WaitingTimeAsDistance) != 0; }
		}

		public bool UseElapsedTime
		{
			get { return (iMeterFlags & MeterFlagBits.UseElapsedTime) != 0; }
		}

		public bool ManualTariffWhenHired
		{
			get { return (iMeterFlags & MeterFlagBits.ManualTariffWhenHired) != 0; }
		}

		public bool ProgressiveTariffing
		{
			// The stored bit is inverted: clear means progressive.
			get { return (iMeterFlags & MeterFlagBits.NonProgressiveTariffing) == 0; }
		}

		public bool WelmecCompliant
		{
			get { return (iMeterFlags & MeterFlagBits.WelmecCompliant) != 0; }
		}

		public byte[] RawData
		{
			get { return iRawData; }
			set { iRawData = value; }
		}

		public uint Crc
		{
			// Recomputed on every read from the parsed fields.
			get { return CalulateChecksum(); }
		}

		/// <summary>
		/// Reads fields in a fixed order from the reader, starting at its current position. The
		/// default charging method is replaced right away by ParseMeterFlags, whose switch covers
		/// all four bit combinations.
		/// </summary>
		private TariffTimetable(BinaryReader aReader, Encoding aEncoding)
		{
			iCurrentTariffId = KInvalidTariffId;
			iTimetableTariffId = KInvalidTariffId;
			iWantedTariffId = KInvalidTariffId;
			iChargingMethod = ChargingMethods.DistanceAndTime;
			iDistanceDisplay = DistanceDisplays.None;
			iTariffTimes = new List<TariffTime>();
			iTariffSummaries = new List<TariffSummary>();
			iUsedTariffs = new List<byte>();
			iIsManualTariff = false;

			iMeterClass = aReader.ReadByte(); 							// ASN 0x32
			iRevision = aReader.ReadByte(); 							// ASN 0x33
			iMeterFlags = (MeterFlagBits)aReader.ReadUInt16(); 						// ASN 0x34
			ParseMeterFlags();
			iRefreshTime = aReader.ReadUInt16(); 						// ASN 0x36

			iTimetableEntries = aReader.ReadByte(); 					// TTM 0x20
			iManualEntries = aReader.ReadByte(); 						// TTM 0x21
			byte summaryEntries = aReader.ReadByte(); 					// TTM 0x22

			iTariffTimes = new List<TariffTime>(iTimetableEntries);
			for (int i = 0; i < iTimetableEntries; ++i)					// One entry at 0x23
			{
				var time = new TariffTime(aReader);
				iTariffTimes.Add(time);
				AddUsedTariff(time.TariffId);
			}

			for (int i = 0; i < iManualEntries; ++i)					// Manual transitions - read and discarded
			{
				aReader.ReadByte();
			}

			iTariffSummaries = new List<TariffSummary>(summaryEntries);	// Various at 0x24 (summaryEntries)
			for (int i = 0; i < summaryEntries; ++i)
			{
				var summary = new TariffSummary(aReader, aEncoding);
				iTariffSummaries.Add(summary);
				if (summary.IsManual || KFixedPriceTariffId == summary.Id)
				{
					AddUsedTariff(summary.Id);
				}
			}

			// Cope with old versions of the VehicleServer where checksum might not be present
			if (aReader.BaseStream.Position + 4 <= aReader.BaseStream.Length)
			{
				iTimetableChecksum = aReader.ReadUInt32();
			}
		}

		/// <summary>
		/// Returns null if the meter class differs, or if the timetable is not compliant while a
		/// calibration exists. A forced tariff is selected without checking that a summary exists
		/// for it.
		/// </summary>
		public static TariffTimetable Create(byte aRequestedTimetable, BinaryReader aReader, Encoding aEncoding, byte aForcedTariff, DateTime aUtcTime)
		{
			var result = new TariffTimetable(aReader, aEncoding);

			if (result.MeterClass == aRequestedTimetable)
			{
				if (result.WelmecCompliant || !CalibrationStorage.Instance.CalibrationExists)
				{
					// Products without calibration aren't compliant because WELMEC only allow compliant products to be programmed with calibration
					result.RefreshTimetableTariff(aUtcTime);
					if (aForcedTariff != KInvalidTariffId)
					{
						result.SelectTariff(aForcedTariff);
					}
					else
					{
						result.SelectTimetableTariff();
					}
					return result;
				}
			}

			return null;
		}

		public byte GetNextManualTariffId()
		{
			int nextIndex = GetNextManualTariffIndex();
			if (nextIndex != -1)
			{
				return iTariffSummaries[nextIndex].Id;
			}
			return KInvalidTariffId;
		}

		public void SelectTariff(byte aId)
		{
			iCurrentTariffId = aId;
			iWantedTariffId = aId;

			// timetableTariffId must be the actually Tariff that is in the timetable, but not nesc. in the display order

			// We can't have a manual selection FOR the scheduled tariff
			iIsManualTariff = iCurrentTariffId != iTimetableTariffId;
		}

		public void SelectTimetableTariff()
		{
			SelectTariff(iTimetableTariffId);
		}

		/// <summary>
		/// Searches backwards for the last entry at or before this minute, which relies on entries
		/// being in ascending time order. Example: entries 0→A, 2000→B, 5000→C and minute 2070 give
		/// B. With no entries the scheduled ID is left unchanged.
		/// </summary>
		public void RefreshTimetableTariff(DateTime aUtcTime)
		{
			// When does the new tariff start and when does the next one start?
			ushort weekMinute = MinuteOfWeek(aUtcTime);

			if (iTariffTimes.Count > 0)
			{
				// Before the first switch time of the week, the last entry is still in force from
				// the previous week.
				if (weekMinute < iTariffTimes[0].Time)
				{
					// Wrap around. return the final tariff.
					iTimetableTariffId = iTariffTimes[iTariffTimes.Count - 1].TariffId;
				}
				else
				{
					for (int i = iTariffTimes.Count - 1; i >= 0; --i)
					{
						if (weekMinute >= iTariffTimes[i].Time)
						{
							iTimetableTariffId = iTariffTimes[i].TariffId;
							break;
						}
					}
				}
			}
		}

		public byte GetUsedTariffId(int aIndex)
		{
			if (0 <= aIndex && aIndex < iUsedTariffs.Count)
			{
				return iUsedTariffs[aIndex];
			}
			return KInvalidTariffId;
		}

		public bool IsTariffAvailable(byte aTarrifId)
		{
			return FindTariffSummaryIndex(aTarrifId) >= 0;
		}

		private void ParseMeterFlags()
		{
			// Distance Display
			if ((iMeterFlags & MeterFlagBits.ShowDistance) != 0)
			{
				if ((iMeterFlags & MeterFlagBits.UseMiles) != 0)
				{
					iDistanceDisplay = DistanceDisplays.Miles;
				}
				else
				{
					iDistanceDisplay = DistanceDisplays.Kilometres;
				}
			}
			else
			{
				iDistanceDisplay = DistanceDisplays.None;
			}

			// Charging method
			switch (iMeterFlags & (MeterFlagBits.ChargingMethodMsb | MeterFlagBits.ChargingMethodLsb))
			{
				case MeterFlagBits.ChargingMethodMsb | MeterFlagBits.ChargingMethodLsb:
					iChargingMethod = ChargingMethods.TimeOnly;
					break;

				case MeterFlagBits.ChargingMethodMsb:
					iChargingMethod = ChargingMethods.DistanceOrWaitingTime;
					break;

				case MeterFlagBits.ChargingMethodLsb:
					iChargingMethod = ChargingMethods.DistanceAndTime;
					break;

				case 0:
					iChargingMethod = ChargingMethods.DistanceOnly;
					break;
			}
		}

		private int FindTariffSummaryIndex(byte aTarrifId)
		{
			for (int i = 0; i < iTariffSummaries.Count; ++i)
			{
				var summary = iTariffSummaries[i];
				if (summary.Id == aTarrifId)
				{
					return i;
				}
			}

			return -1;
		}

		private int GetNextManualTariffIndex()
		{
			// If the current tariff is not in our list or there aren't any manual tariffs,
			// then there isn't anything to do
			int currentIndex = FindTariffSummaryIndex(iCurrentTariffId);
			if (currentIndex == -1 || iManualEntries == 0)
			{
				return -1;
			}

			// Starting at the current tariff, cycle through the summaries until we:
			//
			//		a) Find the next tariff that's available to be selected manually
			//		b) Cycle right around to the current tariff again
			int nextIndex = currentIndex;
			TariffSummary nextSummary;
			// A summary is accepted if it is manual or is the scheduled tariff, so the cycle can
			// return to the schedule. Example: [T scheduled, M manual, X], current T gives M;
			// current M skips X and gives T.
			do
			{
				nextIndex++;
				if (nextIndex >= iTariffSummaries.Count)
				{
					nextIndex = 0;
				}

				// Coming back to the start means no other candidate exists.
				if (nextIndex == currentIndex)
				{
					return -1;
				}

				nextSummary = iTariffSummaries[nextIndex];
			}
			while (!nextSummary.IsManual && nextSummary.Id != iTimetableTariffId);

			return nextIndex;
		}

		private void AddUsedTariff(byte aId)
		{
			if (!iUsedTariffs.Contains(aId)) iUsedTariffs.Add(aId);
		}

		/// <summary>
		/// Sunday is 0. Example: Monday 10:30 gives 1440 + 600 + 30 = 2070, and 2130 in summer
		/// time; values that pass 10080 wrap to the start of the week.
		/// </summary>
		private ushort MinuteOfWeek(DateTime aDateTime)
		{
			ushort weekMinute = 0;

			weekMinute += (ushort)((int)aDateTime.DayOfWeek * MinutesPerDay);
			weekMinute += (ushort)(aDateTime.Hour * MinutesPerHour);
			weekMinute += (ushort)(aDateTime.Minute);

			if (IsDaylightSavings(aDateTime))
			{
				weekMinute += MinutesPerHour;

				if (weekMinute >= MinutesPerWeek)
				{
					weekMinute -= MinutesPerWeek;
				}
			}

			return weekMinute;
		}

		/// <summary>
		/// April to September are always true and November to February always false. In March, the
		/// start day is 31 minus the weekday of March 31; that day counts only from hour 1, and
		/// later days are true. October works the same way with its end day, which counts only in
		/// hour 0. Example: March 31 on a Wednesday (3) gives a start on the 28th.
		/// </summary>
		private bool IsDaylightSavings(System.DateTime aDateTime)
		{	// This copied from ASN's BGstPublicTimeheader

			int iMonth = aDateTime.Month;
			if ((iMonth < KMonthMarch) || (iMonth > KMonthOctober))
			{
				return false;
			}

			if ((iMonth > KMonthMarch) && (iMonth < KMonthOctober))
			{
				return true;
			}

			int iDayLightStarts;
			int determinant;

			if (iMonth == KMonthMarch)
			{
				var date = new DateTime(aDateTime.Year, iMonth, KDaysInMarch);
				iDayLightStarts = KDaysInMarch - (int)date.DayOfWeek;
				if (aDateTime.Day < iDayLightStarts)
					return false;

				determinant = aDateTime.Day > iDayLightStarts ? 1 : (aDateTime.Hour > 0 ? 1 : 0);

				return determinant > 0 ? true : false;
			}

			DateTime date1 = new DateTime(aDateTime.Year, iMonth, KDaysInOctober);
			int iEnd = KDaysInOctober - (int)date1.DayOfWeek;

			if (aDateTime.Day < iEnd)
			{
				return true;
			}

			determinant = aDateTime.Day > iEnd ? 0 : (aDateTime.Hour == 0 ? 1 : 0);
			
			return determinant > 0 ? true : false;
		}

		private uint CalulateChecksum()
		{
			var manualTariffIds = new List<byte>();
			foreach (var summary in iTariffSummaries)
			{
				if (summary.IsManual)
				{
					manualTariffIds.Add(summary.Id);
				}
			}
			// Sorting makes the result independent of summary order, and only manual IDs are
			// included.
			manualTariffIds.Sort();

			var dataToCheck = new List<byte>();

			// Flags and the stored checksum are added low byte first.
			ushort flags = (ushort)iMeterFlags;
			dataToCheck.Add(iMeterClass);
			dataToCheck.Add((byte)flags);
			dataToCheck.Add((byte)(flags >> 8));
			if (iTimetableChecksum.HasValue)
			{
				dataToCheck.Add((byte)iTimetableChecksum.Value);
				dataToCheck.Add((byte)(iTimetableChecksum.Value >> 8));
				dataToCheck.Add((byte)(iTimetableChecksum.Value >> 16));
				dataToCheck.Add((byte)(iTimetableChecksum.Value >> 24));
			}
			dataToCheck.AddRange(manualTariffIds);

			return Checksum.Crc32(dataToCheck.ToArray(), dataToCheck.Count);
		}
	}
}
