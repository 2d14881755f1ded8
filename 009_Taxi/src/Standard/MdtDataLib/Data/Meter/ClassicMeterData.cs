using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using Zaltelio.Core.Data;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Metrology;
using Zaltelio.Metrology.Storage;
using Zaltelio.Metrology.Tariffs;
using Zaltelio.Metrology.Logic;
using Zaltelio.Taxi.Data.Jobs;
using Globals = Zaltelio.Parameters.Globals;
using Comms;

namespace Zaltelio.Taxi.Data.Meter
{
	public class ClassicMeterData : MeterData, SpeedDistance.IGpsEstimatedDistance
	{
		private enum MeterDataRequest : byte
		{
			Class = 0x01,
			Timetable = 0x02,
			Tariff = 0x04
		}

		private const byte InvalidMeterTimetableClass = 0xFF;
		private const byte FixedPriceTariffId = 0xFE;
		private const int TariffSize = 72;

		private TariffTimetable iMeterTimetable;
		private List<Tariff> iTariffList = new List<Tariff>();
		private MeterLogic iMeterLogic;
		private byte iTimetableClass = InvalidMeterTimetableClass;
		private byte iForcedTariff = InvalidMeterTimetableClass;
		private string iDistanceDisplay = String.Empty;
		private uint iFixedPrice = UInt32.MaxValue;
		private int iTimetableCheckMinute = -1;
		private int iNextTariffRequestCycles;
		private byte iNextTariffRequestId;
		private bool iTariffQueryRequired = true;

		internal ClassicMeterData(MetrologyClient aMetrologyClient)
			: base(aMetrologyClient)
		{
		}

		#region IMeter implementation

		public override bool TimetableReceived
		{
			get
			{
				return iMeterTimetable != null;
			}
		}

		public override bool CurrentTariffReceived
		{
			get
			{
				return (iMeterTimetable != null) && HaveTariff(iMeterTimetable.CurrentTariffId);
			}
		}

		public override bool WantedTariffReceived
		{
			get
			{
				return (iMeterTimetable != null) && HaveTariff(iMeterTimetable.WantedTariffId);
			}
		}

		public override bool ManualTariffChangeEnabled
		{
			get
			{
				return (iMeterTimetable != null) && iMeterTimetable.ManualTariffChangeEnabled;
			}
		}

		public TariffTimetable MeterTimetable
		{
			get
			{
				return iMeterTimetable;
			}
		}

		public Tariff Tariff
		{
			get
			{
				return (iMeterTimetable != null) ? GetTariff(iMeterTimetable.CurrentTariffId) : null;
			}
		}

		public override string TariffName
		{
			get
			{
				Tariff tariff = Tariff;

				if (tariff != null)
				{
					return tariff.Name;
				}
				else if (iMeterTimetable != null)
				{
					return iMeterTimetable.CurrentTariffName;
				}
				else
				{
					return String.Empty;
				}
			}
		}

		public override bool MeterOn
		{
			get
			{
				return (iMeterLogic != null) && iMeterLogic.MeterOn;
			}
		}

		public override bool MeterCharging
		{
			get
			{
				return (iMeterLogic != null) && iMeterLogic.MeterCharging;
			}
		}

		public override bool ShowWaitingIndicator
		{
			get
			{
				return (iMeterLogic != null) && (iMeterTimetable != null) && iMeterLogic.Waiting
					&& iMeterLogic.MeterCharging && iMeterTimetable.ShowWaitingIndicator;
			}
		}

		public override bool UseMiles
		{
			get
			{
				return (iMeterTimetable != null) && iMeterTimetable.UseMiles;
			}
		}

		public override ulong DistanceInCm
		{
			get
			{
				return iMeterLogic.TotalDistance;
			}
		}

		public override int WaitingTimeMinutes
		{
			get
			{
				// TotalWaitingTime is in seconds
				return (int)(iMeterLogic.TotalWaitingTime / 60);
			}
		}

		public override UInt32 Extras
		{
			get
			{
				return (uint)ShiftFare(iMeterLogic.Extras);
			}
			set
			{
				UnshiftedExtras = UnshiftFare(value);
			}
		}

		private ulong UnshiftedAdjustedFare
		{
			get
			{
				bool applyMinimum = iMeterLogic.MeterOn && (!iMeterLogic.MeterCharging
					|| ((DeviceSecurity.Current.SystemSettings.Version > 4) && DeviceSecurity.Current.SystemSettings.ApplyMinimumFare));

				return iMeterLogic.GetAdjustedFare(applyMinimum);
			}
		}

		public ulong UnshiftedExtras
		{
			set
			{
				iMeterLogic.Extras = value;
				WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Extras, Environment.TickCount, value));
			}
		}

		public override UInt32 MaxExtras
		{
			get
			{
				Tariff tariff = Tariff;

				if (tariff != null)
				{
					if (tariff.ExtrasEnabled)
					{
						return (uint)(ShiftFare(tariff.GetMaxExtras()));
					}
				}

				return 0;
			}
		}

		public override UInt64 AdjustedFare
		{
			get
			{
				return GetResultingFare(UnshiftedAdjustedFare, 0);
			}
		}

		public override UInt64 AdjustedTotal
		{
			get
			{
				return GetResultingFare(UnshiftedAdjustedFare, iMeterLogic.Extras);
			}
		}

		public override bool UsingFixedPrice
		{
			get
			{
				return (iFixedPrice != UInt32.MaxValue);
			}
		}

		public override bool ManualWaitingTime
		{
			get
			{
				if (Configuration.Current.Meter.ManualWaitingTime)
				{
					return true;
				}

				Tariff tariff = Tariff;
				if (tariff != null) return tariff.ManualWaitingTime;

				return false;
			}
		}

		public override bool AllowManualTariffChangeWhileHired
		{
			get
			{
				return (iMeterTimetable != null)
					&& iMeterTimetable.ProgressiveTariffing
					&& (iMeterTimetable.ManualTariffWhenHired || Configuration.Current.Meter.AllowManualTariffChangeWhileHired);
			}
		}

		public override void SetTimetableClass(byte aClass)
		{
			if (aClass != 0)
			{
				iTimetableClass = aClass;
			}
		}

		public override void EnableWaitingTime()
		{
			if (iMeterLogic != null)
			{
				iMeterLogic.EnableWaitingTime();
			}
		}

		public override void StartMeter()
		{
			SetRoofLightOff();
			iMeterLogic.StartFare(Tariff);
			int timestamp = StartJourneyLog();
			WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Class, timestamp, iTimetableClass));
			WriteJourneyLogEntry(new JourneyLogEntry(timestamp, iForcedTariff, iFixedPrice));
			WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, timestamp, Tariff.Id));
			Gratuity = -1;
			FireOnOffChanged(true);
		}

		public override void StopMeter()
		{
			ulong prevTotal = ShiftFare(iMeterLogic.GetAdjustedFare(true));
			ulong newTotal = AddSurge(prevTotal);
			long surgePay = (long)(newTotal - prevTotal);

			MetrologyClient.AddSurgeToTotals(surgePay);
			iMeterLogic.EndFare();

			try
			{
				JourneyLog.Close(true);
			}
			catch (IOException e)
			{
				string message = e.Message;
			}

			ResetForcedTariff();
			SelectTimetableTariff();
			SetRoofLightOn();
			FireOnOffChanged(false);
		}

		public override bool SelectNextManualTariff()
		{
			if ((iMeterTimetable != null) && (GetForcedTariff() == InvalidMeterTimetableClass))
			{
				byte tariffId = iMeterTimetable.GetNextManualTariffId();

				if (tariffId != InvalidMeterTimetableClass)
				{
					return SelectManualTariff(tariffId);
				}
			}

			return false;
		}

		public override IList<string> GetAvailableTariffNames()
		{
			List<string> nameList = new List<string>();

			if ((iMeterTimetable != null) && (GetForcedTariff() == InvalidMeterTimetableClass))
			{
				iMeterTimetable.GetManualTariffNames(nameList);
			}

			return nameList;
		}

		public override bool SelectTariffByName(string aTariffName)
		{
			if ((iMeterTimetable != null) && (GetForcedTariff() == InvalidMeterTimetableClass))
			{
				byte tariffId = iMeterTimetable.GetManualTariffIdByName(aTariffName);

				if ((tariffId != InvalidMeterTimetableClass) && (tariffId != iMeterTimetable.CurrentTariffId))
				{
					return SelectManualTariff(tariffId);
				}
			}

			return false;
		}

		public override void UpdateJobMeterData(JobDataRow aJob)
		{
			base.UpdateJobMeterData(aJob);

			if (aJob != null)
			{
				SetForcedTariff(aJob.ForcedTariff, aJob.FixedPrice);
			}
			else
			{
				ResetForcedTariff();
			}
		}

		public override void OnMeterMessageReceived(Packet aPacket)
		{
			switch ((Globals.BaseToMobileMessage)aPacket.data[0])
			{
			case Globals.BaseToMobileMessage.ChangeTariff:
				HandleChangeTariffMessage(aPacket.data);
				break;

			case Globals.BaseToMobileMessage.MeterClass:
				HandleMeterClassMessage(aPacket.data);
				break;

			case Globals.BaseToMobileMessage.MeterTimetable:
				HandleMeterTimetableMessage(aPacket.data);
				break;

			case Globals.BaseToMobileMessage.MeterTariff:
				HandleMeterTariffMessage(aPacket.data);
				break;
			}
		}

		public override void RequestTimetable(MessageSource aSource)
		{
			byte[] data = BuildRequestClassAndTimetableMessage();
			TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.QueryMeter, true, false, data, Configuration.Current.AckRetry.MessageRetries, aSource);
		}

		public override bool RequestWantedTariff(bool aToHire, MessageSource aSource)
		{
			byte[] data = BuildRequestTariffMessage();
			TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.QueryMeter, true, false, data, Configuration.Current.AckRetry.MessageRetries, aSource);
			return true;
		}

		public override void RequestNextTariff()
		{
			byte[] data = BuildRequestNextTariffMessage();

			if (data != null)
			{
				TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.QueryMeter, true, false, data, Configuration.Current.AckRetry.MessageRetries);
			}
		}

		public override bool IsTariffQueryRequired()
		{
			return iTariffQueryRequired && MdtStatus.Instance.Busy && Configuration.Current.Meter.QueryTariff && !UsingFixedPrice;
		}

		public override void OnTariffQueryComplete()
		{
			iTariffQueryRequired = false;
		}
		#endregion //IMeter implementation

		#region Internal Methods

		#region Surcharges

		public void SetForcedTariff(byte aTariff, uint aFixedPrice)
		{
			if (UInt32.MaxValue != aFixedPrice)
			{
				aFixedPrice = UnshiftFare(aFixedPrice);
			}

			WriteJourneyLogEntry(new JourneyLogEntry(Environment.TickCount, aTariff, aFixedPrice));

			if (UInt32.MaxValue != aFixedPrice)
			{
				SetFixedPrice(aFixedPrice);

				if (iMeterTimetable != null)
				{
					/* Current timetable might return a valid tariff, so always
					 * force the tariff change.
					 */
					TryToChangeTariff(FixedPriceTariffId);
				}

				FireDisplayChanged(MeterChangeFlags.TariffChanged);
			}
			else if (InvalidMeterTimetableClass != aTariff)
			{
				if ((iFixedPrice == UInt32.MaxValue) || !MeterOn)
				{
					iForcedTariff = aTariff;
					iFixedPrice = UInt32.MaxValue;

					if (iMeterTimetable != null)
					{
						TryToChangeTariff(aTariff);
					}
				}
			}
			else
			{
				ResetForcedTariff();
			}
		}

		public void ResetForcedTariff()
		{
			if ((iFixedPrice == UInt32.MaxValue) || !MeterOn)
			{
				if ((iForcedTariff != InvalidMeterTimetableClass) || (iFixedPrice != UInt32.MaxValue) || ((iMeterTimetable != null) && (iMeterTimetable.CurrentTariffId == FixedPriceTariffId)))
				{
					iForcedTariff = InvalidMeterTimetableClass;
					iFixedPrice = UInt32.MaxValue;

					if (!MeterOn)
					{
						SelectTimetableTariff();
					}
				}

				iTariffQueryRequired = true;
			}
		}
		#endregion //Surcharges

		#region Message Handling

		public byte[] BuildRequestClassAndTimetableMessage()
		{
			MeterDataRequest flags = MeterDataRequest.Timetable;
			byte reserved = 0;

			if (iTimetableClass == InvalidMeterTimetableClass)
			{
				flags |= MeterDataRequest.Class;
			}

			return new byte[] { (byte)flags, reserved };
		}

		public byte[] BuildRequestTariffMessage()
		{
			return BuildRequestTariffMessage(iMeterTimetable.WantedTariffId);
		}

		public byte[] BuildRequestNextTariffMessage()
		{
			if (!TimetableReceived)
			{
				return BuildRequestClassAndTimetableMessage();
			}
			else
			{
				while (iNextTariffRequestCycles < 3)
				{
					byte tariffId = iNextTariffRequestId++;

					if (tariffId == Byte.MaxValue)
					{
						++iNextTariffRequestCycles;
					}
					else if (iMeterTimetable.IsTariffAvailable(tariffId) && !HaveTariff(tariffId))
					{
						return BuildRequestTariffMessage(tariffId);
					}
				}
			}

			return null;
		}

		#endregion

		#endregion //Internal Methods

		#region MeterData overrides
		internal override bool OnMeterDisplayChanged(MeterChangeFlags aFlags)
		{
			if ((aFlags & MeterChangeFlags.DistanceTraveledDisplayChanged) != 0)
			{
				string distanceDisplay = BuildDistanceDisplayString(iMeterLogic.TotalDistance);

				if (distanceDisplay != iDistanceDisplay)
				{
					iDistanceDisplay = distanceDisplay;
				}
				else
				{
					aFlags &= ~MeterChangeFlags.DistanceTraveledDisplayChanged;
				}
			}

			if (aFlags != MeterChangeFlags.None)
			{
				int timestamp = Environment.TickCount;
				
				WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Distance, timestamp, iMeterLogic.TotalDistance));

				if ((aFlags & MeterChangeFlags.WaitingChanged) != 0)
				{
					WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Waiting, timestamp, iMeterLogic.Waiting));
				}

				FireDisplayChanged(aFlags);
				return true;
			}

			return false;
		}

		protected override void OnTick()
		{
			if (Speedometer != null)
			{
				Speedometer.OnTick();
			}

			if (MeterOn)
			{
				iMeterLogic.OnTick();
			}

			if (iMeterTimetable != null)
			{
				CheckTimetableForTariffChange();
			}
		}

		protected override void Dispose(bool aDisposing)
		{
			base.Dispose(aDisposing);

			if (iMeterLogic != null)
			{
				iMeterLogic.Close();
				iMeterLogic = null;
			}
		}
		#endregion //MeterData overrides

		#region Message handlers

		private void HandleMeterClassMessage(byte[] aData)
		{
			if (aData.Length > 1)
			{
				iTimetableClass = aData[1];
			}
		}

		private void HandleMeterTimetableMessage(byte[] aData)
		{
			if ((iTimetableClass != InvalidMeterTimetableClass) && LoadedPulseCalibration && !MeterOn)
			{
				using (MemoryStream ms = new MemoryStream(aData))
				{
					using (BinaryReader reader = new BinaryReader(ms))
					{
						byte meterClass = reader.ReadByte();
						byte timetableCount = reader.ReadByte();
						ushort meterFlags = reader.ReadUInt16();

						for (int i = 0; i < timetableCount; ++i)
						{
							int offset = (int)ms.Position;
							TariffTimetable newTimetable = TariffTimetable.Create(iTimetableClass, reader, Locale.Current.Encoding, GetForcedTariff(), OpSystem.Current.GetSystemTime());

							if (newTimetable != null)
							{
								int length = (int)ms.Position - offset;
								newTimetable.RawData = GpcBuffer.Copy(aData, offset, length);

								if ((iMeterTimetable == null) || !GpcBuffer.Equal(newTimetable.RawData, iMeterTimetable.RawData))
								{
									JourneyLog.SaveTimetable(newTimetable.MeterClass, newTimetable.RawData);
									MetrologyLib.LogTimetable(OpSystem.Current.GetLocalTime(), newTimetable);
								}

								iMeterTimetable = newTimetable;
								CreateMeterLogic();
								iDistanceDisplay = BuildDistanceDisplayString(0);

								if (iFixedPrice != UInt32.MaxValue)
								{
									UpdateFixedPriceTariff();
								}

								TaxiDataSource.Current.OnMeterTimetableReceived();
							}
						}
					}
				}
			}
		}

		private void HandleMeterTariffMessage(byte[] aData)
		{
			int tariffCount = aData[1];

			for (int offset = 2, count = 0; (count < tariffCount) && (offset + TariffSize <= aData.Length); offset += TariffSize, ++count)
			{
				byte[] tariffData = GpcBuffer.Copy(aData, offset, TariffSize);

				if (FixedPriceTariffId == tariffData[0])
				{
					UpdateFixedPriceTariffData(tariffData);
				}

				Tariff newTariff = new Tariff(tariffData, Locale.Current.Encoding);

				if (StoreTariff(newTariff))
				{
					JourneyLog.SaveTariff(newTariff.Id, newTariff.RawData);
					MetrologyLib.LogTariff(OpSystem.Current.GetLocalTime(), newTariff);
				}
			}

			if (MeterOn && (iMeterTimetable != null))
			{
				CheckTimetableForTariffChange();

				byte wantedTariffId = iMeterTimetable.WantedTariffId;

				if (GetForcedTariff() != InvalidMeterTimetableClass)
				{
					wantedTariffId = GetForcedTariff();
				}

				if ((wantedTariffId != iMeterTimetable.CurrentTariffId) && HaveTariff(wantedTariffId) && ChangeTariffWhileHired(wantedTariffId))
				{
					SelectTariff(wantedTariffId);
				}
			}

			TaxiDataSource.Current.OnMeterTariffReceived();
		}

		private void HandleChangeTariffMessage(byte[] aData)
		{
			bool forcedChange = false;

			if ((aData.Length > 1) && Configuration.Current.Meter.UsingMeterOrFareCalculator)
			{
				byte tariffId = aData[1];

				if (InvalidMeterTimetableClass == tariffId)
				{
					if (aData.Length > 5)
					{
						uint fixedPrice = (uint)(aData[2] << 24 | aData[3] << 16 | aData[4] << 8 | aData[5]);
	#if DEBUG
                        Debug.WriteLine("Change to fixed price tariff with new fare: {0}", fixedPrice);
	#endif
						SetForcedTariff(InvalidMeterTimetableClass, fixedPrice);

						forcedChange = true;
					}
				}
				else
				{
	#if DEBUG
                    Debug.WriteLine("Change to forced tariff: {0}", tariffId);
	#endif
					SetForcedTariff(tariffId, UInt32.MaxValue);

					forcedChange = true;
				}
			}

			if (forcedChange)
			{
				byte[] data = new byte[aData.Length - 1];
				Buffer.BlockCopy(aData, 1, data, 0, data.Length);

				TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.ChangeTariffApproved, true, false, data, Configuration.Current.AckRetry.MessageRetries);
			}

			TaxiDataSource.Current.OnTariffQueryComplete(true);
		}

		private byte[] BuildRequestTariffMessage(byte aTariffId)
		{
			MeterDataRequest flags = MeterDataRequest.Tariff;
			byte tariffCount = 1;

			return new byte[] { (byte)flags, tariffCount, aTariffId };
		}

		#endregion //Message handlers

		#region Journey log

		protected override byte[] BuildTariffData()
		{
			if (iMeterTimetable != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(ms))
					{
						if (iFixedPrice != UInt32.MaxValue)
						{
							/* Fixed price job. Store current timetable tariff and the forced fixed price. */
							writer.Write((byte)3);
							writer.Write(iMeterTimetable.CurrentTariffId);
							writer.Write(ShiftFare(iFixedPrice));
						}
						else if (iForcedTariff != InvalidMeterTimetableClass)
						{
							/* Forced to another valid tariff - Store current timetable tariff and forced tariff. */
							writer.Write((byte)2);
							writer.Write(iMeterTimetable.CurrentTariffId);
							writer.Write(iForcedTariff);
						}
						else
						{
							/* No tariff overrides. Store current timetable tariff. */
							writer.Write((byte)1);
							writer.Write(iMeterTimetable.CurrentTariffId);
						}

						return ms.ToArray();
					}
				}
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region GPS estimated mileage implementation
		bool SpeedDistance.IGpsEstimatedDistance.IsEnabled()
		{
			return MeterOn && TimetableReceived;
		}

		UInt16 SpeedDistance.IGpsEstimatedDistance.NoGpsSpeed()
		{
			Tariff tariff = Tariff;

			if (tariff != null)
			{
				return tariff.NoGpsSpeed;
			}
			else
			{
				return 0;
			}
		}
		#endregion

		#region Journey log recovery

		private void RecoverTimetable()
		{
			byte[] data = JourneyLog.LoadTimetable(iTimetableClass);

			using (MemoryStream ms = new MemoryStream(data))
			{
				using (BinaryReader reader = new BinaryReader(ms))
				{
					TariffTimetable newTimetable = TariffTimetable.Create(iTimetableClass, reader, Locale.Current.Encoding, GetForcedTariff(), OpSystem.Current.GetSystemTime());

					if (newTimetable == null)
					{
						throw new Exception("Recovered timetable was invalid");
					}

					newTimetable.RawData = data;
					iMeterTimetable = newTimetable;
					CreateMeterLogic();
					iDistanceDisplay = BuildDistanceDisplayString(0);
				}
			}
		}

		private void RecoverTariff(byte aId)
		{
			if (!HaveTariff(aId))
			{
				byte[] data = JourneyLog.LoadTariff(aId);

				if (FixedPriceTariffId == aId)
				{
					UpdateFixedPriceTariffData(data);
				}

				Tariff tariff = new Tariff(data, Locale.Current.Encoding);

				if (tariff.Id != aId)
				{
					throw new Exception("Recovered tariff has wrong ID");
				}

				StoreTariff(tariff);
			}
		}

		private void CreateMeterLogic()
		{
			if (iMeterLogic != null)
			{
				iMeterLogic.Close();
				iMeterLogic = null;
			}

			if (iMeterTimetable != null)
			{
				TaxiDataSource.Current.MeterDiagnostics.UpdateClass(iMeterTimetable.MeterClass, iMeterTimetable.Crc);
			}

			MeterConfig config = new MeterConfig(Configuration.Current.Meter.ChargeDistanceWhenStopped, Configuration.Current.Meter.ManualWaitingTime);

			iMeterLogic = MeterLogic.Create(iMeterTimetable, config, MetrologyClient, Speedometer);

			if (iMeterLogic != null)
			{
				SetRoofLightOn();
			}
		}

		#endregion

		#region JourneyLogRecoverer

		protected override void OnInitialising()
		{
			Speedometer = CreateSpeedometer(this);
			CreateMeterLogic();
			base.OnInitialising();
		}

		protected override int RecoverFromJourneyLogEntry(JourneyLogEntry aEntry, int aTime)
		{
			switch (aEntry.Type)
			{
			case JourneyLogEntry.Tag.Class:
				iTimetableClass = aEntry.Id;
				aTime = aEntry.Time;
				RecoverTimetable();
				break;

			case JourneyLogEntry.Tag.Tariff:
				RecoverTariff(aEntry.Id);

				if (MeterOn)
				{
					aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);

					if (!ChangeTariffWhileHired(aEntry.Id))
					{
						throw new Exception("Progressive tariffing not allowed");
					}

					iMeterTimetable.SelectTariff(aEntry.Id);
				}
				else
				{
					iMeterTimetable.SelectTariff(aEntry.Id);
					iMeterLogic.StartFare(Tariff);
				}
				break;

			case JourneyLogEntry.Tag.Distance:
				aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
				iMeterLogic.RecoverDistance(aEntry.Value);
				break;

			case JourneyLogEntry.Tag.Waiting:
				aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
				iMeterLogic.RecoverWaiting(aEntry.Flag);
				break;

			case JourneyLogEntry.Tag.MeterCharging:
				aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
				iMeterLogic.SetCharging(aEntry.Flag);
				break;

			case JourneyLogEntry.Tag.Extras:
				aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
				iMeterLogic.Extras = aEntry.Value;
				break;

			case JourneyLogEntry.Tag.ForcedTariff:
				if (UInt32.MaxValue != aEntry.FixedPrice)
				{
					RecoverTariff(FixedPriceTariffId);
					SetFixedPrice(aEntry.FixedPrice);
				}
				else if (InvalidMeterTimetableClass != aEntry.Id)
				{
					iForcedTariff = aEntry.Id;
					iFixedPrice = UInt32.MaxValue;
					RecoverTariff(iForcedTariff);
				}
				break;

			default:
				throw new NotSupportedException();
			}

			return aTime;
		}

		protected override void AbortRecoverFromJourneyLog()
		{
			iTimetableClass = InvalidMeterTimetableClass;
			iMeterTimetable = null;
			iTariffList.Clear();
			ResetForcedTariff();
			CreateMeterLogic();
		}
		#endregion

		protected override void SetMeterCharging(bool aCharging, bool aNotUsed)
		{
			iMeterLogic.SetCharging(aCharging);
			WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.MeterCharging, Environment.TickCount, aCharging));
		}

		#region Helpers

		private string BuildDistanceDisplayString(ulong aDistance)
		{
			return Locale.Current.ToDistanceString(aDistance, iMeterTimetable.UseMiles);
		}

		private bool HaveTariff(byte aTariffId)
		{
			foreach (Tariff tariff in iTariffList)
			{
				if (tariff.Id == aTariffId)
				{
					return true;
				}
			}

			return false;
		}

		private bool StoreTariff(Tariff aTariff)
		{
			for (int i = 0; i < iTariffList.Count; ++i)
			{
				if (iTariffList[i].Id == aTariff.Id)
				{
					if (!GpcBuffer.Equal(aTariff.RawData, iTariffList[i].RawData))
					{
						iTariffList[i] = aTariff;
						UpdateDiagnosticsTariff(aTariff);
						return true;
					}
					else
					{
						return false;
					}
				}
			}

			iTariffList.Add(aTariff);
			UpdateDiagnosticsTariff(aTariff);

			return true;
		}

		private void UpdateDiagnosticsTariff(Tariff aTariff)
		{
			if (FixedPriceTariffId != aTariff.Id)
			{
				TaxiDataSource.Current.MeterDiagnostics.UpdateTariff(aTariff.Id, aTariff.Name, aTariff.Crc);
			}
		}

		private Tariff GetTariff(byte aTariffId)
		{
			foreach (Tariff tariff in iTariffList)
			{
				if (tariff.Id == aTariffId)
				{
					return tariff;
				}
			}

			return null;
		}

		private bool SelectManualTariff(byte aTariffId)
		{
			bool selected = false;

			if (MeterOn)
			{
				if (!HaveTariff(aTariffId))
				{
					iMeterTimetable.WantedTariffId = aTariffId;
					selected = true;
				}
				else if (ChangeTariffWhileHired(aTariffId))
				{
					SelectTariff(aTariffId);
				}
			}
			else
			{
				SelectTariff(aTariffId);
			}

			return selected;
		}

		private void CheckTimetableForTariffChange()
		{
			DateTime dtNow = OpSystem.Current.GetSystemTime();
			int minute = dtNow.Minute;

			if (minute != iTimetableCheckMinute)
			{
				iTimetableCheckMinute = minute;
				iMeterTimetable.RefreshTimetableTariff(dtNow);

				if ((iMeterTimetable.TimetableTariffId != iMeterTimetable.CurrentTariffId) && !iMeterTimetable.IsManualTariff && (GetForcedTariff() == InvalidMeterTimetableClass))
				{
					TryToChangeTariff(iMeterTimetable.TimetableTariffId);
				}
			}
		}

		private void TryToChangeTariff(byte aTariffId)
		{
			bool changeTariffNow = false;

			if (MeterOn)
			{
				if (HaveTariff(aTariffId))
				{
					changeTariffNow = ChangeTariffWhileHired(aTariffId);
				}
				else
				{
					byte[] data = BuildRequestTariffMessage(aTariffId);
					TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.QueryMeter, true, false, data, Configuration.Current.AckRetry.MessageRetries);
					iMeterTimetable.WantedTariffId = aTariffId;
				}
			}
			else
			{
				// Meter off - Change tariff now
				changeTariffNow = true;
			}

			if (changeTariffNow)
			{
				SelectTariff(aTariffId);
			}
		}

		private bool ChangeTariffWhileHired(byte aTariffId)
		{
			if (iMeterLogic != null && iMeterLogic.ChangeTariffWhileHired(GetTariff(aTariffId)))
			{
				WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, Environment.TickCount, aTariffId));
				return true;
			}

			return false;
		}

		private void SelectTariff(byte aTariffId)
		{
			iMeterTimetable.SelectTariff(aTariffId);
			FireTariffChanged();
		}

		private void SelectTimetableTariff()
		{
			if (iMeterTimetable != null)
			{
				SelectTariff(iMeterTimetable.TimetableTariffId);
			}
		}

		private void SetFixedPrice(uint aFixedPrice)
		{
			iFixedPrice = aFixedPrice;
			iForcedTariff = InvalidMeterTimetableClass;
			UpdateFixedPriceTariff();
		}

		private void UpdateFixedPriceTariff()
		{
			byte[] rawData = new byte[TariffSize];
			bool isNewTariff = false;

			/* If we already have a fixed price tariff then copy the raw data.
			 * 
			 * If no tariff has arrived and the timetable does not offer a
			 * fixed price tariff then create a new tariff.
			 */
			Tariff fixedTariff = GetTariff(FixedPriceTariffId);

			if (fixedTariff != null)
			{
				Buffer.BlockCopy(fixedTariff.RawData, 0, rawData, 0, TariffSize);
			}
			else if ((iMeterTimetable != null) && !iMeterTimetable.IsTariffAvailable(FixedPriceTariffId))
			{
				rawData[0] = FixedPriceTariffId;	// Tariff Id
				rawData[4] = 1;				// Active
				rawData[8] = 0xFF;			// Extra flags
				rawData[9] = 0xFF;			// Extra cap
				rawData[10] = 0xFF;			// Extra cap
				rawData[11] = 0xFF;			// Extra cap
				rawData[12] = 0xFF;			// Extra per
				rawData[13] = 0xFF;			// Extra per
				rawData[14] = 0xFF;			// Extra per
				rawData[15] = 0xFF;			// Extra minimum
				rawData[20] = 0xFF;			// Waiting free speed
				rawData[21] = 0xFF;			// Waiting free speed
				isNewTariff = true;
			}
			else
			{
				// Nothing to do
				return;
			}

			UpdateFixedPriceTariffData(rawData);
			fixedTariff = new Tariff(rawData, Locale.Current.Encoding);
			StoreTariff(fixedTariff);

			if (isNewTariff)
			{
				JourneyLog.SaveTariff(fixedTariff.Id, fixedTariff.RawData);
			}
		}

		private void UpdateFixedPriceTariffData(byte[] aData)
		{
			aData[16] = (byte)(iFixedPrice >> 16);
			aData[17] = (byte)(iFixedPrice >> 24);
			aData[18] = (byte)iFixedPrice;
			aData[19] = (byte)(iFixedPrice >> 8);
		}

		private byte GetForcedTariff()
		{
			if (iFixedPrice != UInt32.MaxValue)
			{
				return FixedPriceTariffId;
			}
			else
			{
				return iForcedTariff;
			}
		}

		private UInt64 ShiftFare(UInt64 aValue)
		{
			for (int i = Configuration.Current.Meter.FareDecimalShift; i > 0; --i)
			{
				aValue *= 10;
			}

			return aValue;
		}

		private uint UnshiftFare(uint aValue)
		{
			uint shiftValue = 1;

			for (int i = Configuration.Current.Meter.FareDecimalShift; i > 0; --i)
			{
				shiftValue *= 10;
			}

			return aValue / shiftValue;
		}

		private UInt64 GetResultingFare(UInt64 aFare, UInt64 aExtras)
		{
			UInt64 total = ShiftFare(aFare);
			total = AddSurge(total);
			total += ShiftFare(aExtras);

			return total;
		}
		#endregion //Helpers
	}
}
