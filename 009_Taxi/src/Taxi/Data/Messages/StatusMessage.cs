/*
 * Base status record shared by the status packet parsers, and the builder of the status text. The
 * Packet constructor reads the five fixed bytes through ReadStatus, then any extra info.
 * Subclasses use the protected constructor and fill the protected fields themselves, reusing
 * ReadStatus, ReadCallsign and ReadExtraInfo. CreateUserMessage turns whatever was set into a
 * Status-type MessageDataRow. It uses one layout when queue positions are absent and another when
 * they are present.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Comms;

using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	public class StatusMessage
	{
		protected Byte iMode;
		protected Int16 iZone;
		protected Byte iPosition;
		protected Byte iHour;
		protected Byte iMinute;
		protected Boolean iBusy;
		protected Boolean iHidden;
		protected Boolean iHideZone;
		/// <summary>
		/// Stays null until a parser reads completed job stages.
		/// </summary>
		protected Byte[] iCompletedJobStages;
		/// <summary>
		/// Stays null unless backup queue positions were parsed, and CreateUserMessage uses that to
		/// pick its layout.
		/// </summary>
		protected List<QueuePosition> iQueuePositions;
		protected Penalty iPenalty;
		protected String iVehicleCallsign = String.Empty;
		protected String iDriverCallsign = String.Empty;
		
		public Byte Mode { get { return iMode; } }
		public Int16 Zone { get { return iZone; } }
		/// <summary>
		/// A hidden zone is reported as 0, while Zone keeps the real number.
		/// </summary>
		public Int16 DisplayZone { get { return iHideZone ? (Int16)0 : iZone; } }
		public Byte Position { get { return iPosition; } }
		public Byte Hour { get { return iHour; } }
		public Byte Minute { get { return iMinute; } }
		public String DriverCallsign { get { return iDriverCallsign; } set { iDriverCallsign = value; } }
		public String VehicleCallsign { get { return iVehicleCallsign; } set { iVehicleCallsign = value; } }
		public Boolean Busy { get { return iBusy; } }
		public Boolean Hidden { get { return iHidden; } }
		public Byte[] CompletedJobStages { get { return iCompletedJobStages; } }
		public Penalty Penalty { get { return iPenalty; } }
		
		public StatusMessage(Packet aPacket)
		{
			Byte[] _data = aPacket.data;
			
			// Empty data leaves every field at its default. Data shorter than five bytes makes the
			// reader throw out of the constructor.
			if (_data.Length > 0)
			{
				using (MemoryStream _ms = new MemoryStream(_data))
				{
					using (BinaryReader _reader = new BinaryReader(_ms))
					{
						ReadStatus(_reader);
						
						if (_ms.Position < _ms.Length)
						{
							ReadExtraInfo(_reader);
						}
					}
				}
			}
		}
		
		protected StatusMessage()
		{
		}
		
		protected void ReadStatus(BinaryReader aReader)
		{
			iMode = aReader.ReadByte();
			// Only one byte is read here, so zones above 255 cannot arrive through this path.
			iZone = aReader.ReadByte();
			iPosition = aReader.ReadByte();
			iHour = aReader.ReadByte();
			iMinute = aReader.ReadByte();
			
			// The listed mode codes set busy, zone hiding or hidden; any other mode sets none of
			// them.
			switch (iMode)
			{
				case 129:
				case 134:
					iBusy = true;
					break;
					
				case 131:
				case 136:
					iBusy = true;
					iHideZone = true;
					break;
					
				case 132:
				case 137:
					iHideZone = true;
					break;
					
				case 133:
					iHidden = true;
					break;
			}
		}
		
		protected String ReadCallsign(BinaryReader aReader, Int32 aLength)
		{
			// ReadBytes may return fewer bytes at the end of the stream, which gives a shorter
			// callsign instead of an error.
			Byte[] _raw = aReader.ReadBytes(aLength);
			String _callsign = Configuration.Current.Identity.LanguageEncoding.GetString(_raw, 0, _raw.Length);
			
			// Cut off at the first terminator.
			Int32 _terminator = _callsign.IndexOf('\0');
			// For example, "AB\0" yields "AB", so padded callsigns shrink to their real length.
			if (_terminator != -1)
			{
				_callsign = _callsign.Substring(0, _terminator);
			}
			
			return _callsign;
		}
		
		protected void ReadExtraInfo(BinaryReader aReader)
		{
			Byte _info = aReader.ReadByte();
			
			// Only a set top bit means stage data, so 0x83 reads three stage bytes. Without that
			// bit the byte is consumed and nothing else is read.
			if ((_info & 0x80) != 0)
			{
				iCompletedJobStages = aReader.ReadBytes(_info & 0x7f);
			}
		}
		
		public MessageDataRow CreateUserMessage()
		{
			String _text = String.Empty;
			
			// Without queue positions, the text has separate time, callsign, zone name and busy or
			// position lines. With them, a combined time and state line is followed by one zone
			// and position line per queue.
			if (iQueuePositions == null)
			{
				_text += BuildMessageTime();
				_text += BuildMessageVehicleDriver();
				_text += BuildMessageZone();
				_text += BuildMessagePosStatus();
			}
			else
			{
				String _state = Locale.Current.Translations[iBusy ? "StatusMessage.Busy" : "StatusMessage.Clear"];
				_text += String.Format("{0:00}:{1:00}  {2}\n", iHour, iMinute, _state);
				
				// With the zone hidden, neither the main zone line nor any backup queue line
				// appears.
				if (!iHideZone)
				{
					_text += FormatZonePos(TaxiDataSource.Current.ZoneInformation.GetZoneName(iZone), iPosition);
					
					foreach (QueuePosition _queuePosition in iQueuePositions)
					{
						_text += FormatZonePos(_queuePosition.ZoneName, _queuePosition.Position);
					}
				}
				
				_text += BuildMessageVehicleDriver();
			}
			
			if (iPenalty != null)
			{
				// The penalty line is appended in either layout.
				_text += iPenalty.BuildText() + "\n";
			}
			
			return new MessageDataRow(_text, MessageDataRow.MessageType.Status);
		}
		
		private String BuildMessageTime()
		{
			return String.Format("{0:00}:{1:00}\n", iHour, iMinute);
		}
		
		private String BuildMessageVehicleDriver()
		{
			String _text = String.Empty;
			
			// Callsigns share one line, vehicle first, each only if non-empty; with both empty no
			// line is added.
			if (iVehicleCallsign.Length > 0 || iDriverCallsign.Length > 0)
			{
				if (iVehicleCallsign.Length > 0)
				{
					String _vehicleTag = Locale.Current.Translations["StatusMessage.VehicleTag"];
					_text += String.Format("{0} {1}   ", _vehicleTag, iVehicleCallsign);
				}
				
				if (iDriverCallsign.Length > 0)
				{
					String _driverTag = Locale.Current.Translations["StatusMessage.DriverTag"];
					_text += String.Format("{0} {1}", _driverTag, iDriverCallsign);
				}
				
				_text += "\n";
			}
			
			return _text;
		}
		
		private String BuildMessageZone()
		{
			String _text = String.Empty;
			
			if (!iHideZone)
			{
				String _zoneName = TaxiDataSource.Current.ZoneInformation.GetZoneName(iZone);
				
				// An empty zone name adds no line.
				if (_zoneName.Length > 0)
				{
					_text = String.Format("{0}\n", _zoneName);
				}
			}
			
			return _text;
		}
		
		private String BuildMessagePosStatus()
		{
			if (iBusy)
			{
				return String.Format("{0}\n", Locale.Current.Translations["StatusMessage.Busy"]);
			}
			
			String _clear = Locale.Current.Translations["StatusMessage.Clear"];
			
			// Position 0 shows only the clear state, 0xff shows "**", and any other value is
			// printed as a number.
			if (iPosition == 0)
			{
				return _clear + "\n";
			}
			
			String _posTag = Locale.Current.Translations["StatusMessage.PosTag"];
			
			if (iPosition == 0xff)
			{
				return String.Format("{0}   {1} **\n", _clear, _posTag);
			}
			
			return String.Format("{0}   {1} {2}\n", _clear, _posTag, iPosition);
		}
		
		private String FormatZonePos(String aZoneName, Byte aPosition)
		{
			String _posTag = Locale.Current.Translations["StatusMessage.PosTag"];
			// 0xff prints "**", the same as in BuildMessagePosStatus.
			String _position = (aPosition == 0xff) ? "**" : aPosition.ToString();
			
			return String.Format("{0} {1} {2}\n", aZoneName, _posTag, _position);
		}
	}
}
