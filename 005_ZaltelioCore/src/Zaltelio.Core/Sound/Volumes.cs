/*
 * Holds the ordered set of volume channels shown as a selectable table, and stores their levels in
 * a compact binary form. The constructor fixes which channels exist. Read applies stored records
 * to those channels by type, and Write emits them in list order. Lookups by type scan the list, so
 * asking for a channel that was not created returns null.
 */
using System;
using System.IO;
using Zaltelio.Data;

namespace Zaltelio.Core.Sound
{
	public class Volumes : TableDataSource
	{
		public static Volumes Current;

		public Volume this[int pos]
		{
			get { return ( Volume )base[pos];}
		}

		public Volume General
		{
			get { return GetVolume( VolumeType.General ); }
		}

		public Volume MessageAlert
		{
			get { return GetVolume(VolumeType.MessageAlert); }
		}
		
		public Volume BidBeep
		{
			get { return GetVolume(VolumeType.BidBeep); }
		}
		
		public Volume Navigation
		{
			get { return GetVolume(VolumeType.Navigation); }
		}

		public Volume TextToSpeach
		{
			get { return GetVolume(VolumeType.TextToSpeach); }
		}

		public Volume Radio
		{
			get { return GetVolume(VolumeType.Radio); }
		}

		public Volume GsmVoice
		{
			get { return GetVolume(VolumeType.GsmVoice); }
		}


		/// <summary>
		/// Radio and GsmVoice exist only when their flags are set. The other channels are always
		/// added, and every channel starts unmuted.
		/// </summary>
		public Volumes(bool aShowRadioVolume , bool aShowGsmVolume)
		{
			Add(new Volume(VolumeType.General, 100, "Volumes.General", false));
			Add(new Volume(VolumeType.MessageAlert, 100, "Volumes.MessageAlert", false));
			Add(new Volume(VolumeType.BidBeep, 100, "Volumes.BidBeep", false));
			Add(new Volume(VolumeType.Navigation, 100, "Volumes.Navigation", false));
			if( aShowRadioVolume )
				Add( new Volume( VolumeType.Radio, 80, "Volumes.Radio", false ) );
			if ( aShowGsmVolume )
				Add( new Volume( VolumeType.GsmVoice, 50, "Volumes.GsmVoice", false ) );
			Add(new TTSVolume(100, "Volumes.TextToSpeach", false));

			SetSelectedItemPos( 0 );
		}

        public void Read(BinaryReader aReader)
        {
            // SetVolume ignores a record whose type has no matching channel, but its bytes are
            // still read, so the following records stay aligned.
            short recCount = aReader.ReadInt16();
            for (short recNo = 0; recNo < recCount; recNo++)
            {
                VolumeType volumeType = (VolumeType)aReader.ReadByte();
                int level = aReader.ReadInt32();
                bool mute = aReader.ReadBoolean();
                SetVolume(volumeType, level, mute);
            }
        }

		public void Write(BinaryWriter aWriter)
		{
			// Each record is a type byte, a 4-byte level and a bool, so six channels take 2 + 6 ×
			// 6 = 38 bytes. This layout must match Read.
			aWriter.Write( (Int16)this.iData.Count );
			for( int i = 0; i < iData.Count; i++ )
			{
				Volume volume = this[i];
				aWriter.Write( (Byte)volume.VolumeType );
				// The raw level is saved so a muted channel keeps its level after reload.
				aWriter.Write( volume.NonMuteLevel );
				aWriter.Write( volume.Mute );
			}
		}

		public void SetVolume( VolumeType aVolumeType, int aLevel, bool aMute )
		{
			Volume volume = GetVolume( aVolumeType );
			if( volume != null )
			{
				// The level is set before the mute flag. When the channel is currently unmuted,
				// both setters notify, and the second notification carries the final effective
				// level.
				volume.NonMuteLevel = aLevel;
				volume.Mute = aMute;
			}
		}

		public int GetVolumeLevel( VolumeType aVolumeType )
		{
			Volume volume = GetVolume( aVolumeType );
			if( volume != null )
				return volume.Level;
			// A missing channel reads as 0, the same as a muted one.
			return 0;
		}

		private Volume GetVolume( VolumeType aVolumeType )
		{
			for (int pos = 0; pos < this.Count; pos++)
			{
				Volume volume = this[pos];
				if( volume != null && volume.VolumeType == aVolumeType )
					return volume;
			}
			return null;
		}

		public new Volume SelectedItem
		{
			get {return (Volume)(base.SelectedItem);}
		}

		public new Volume MoveSelectedTop()
		{
			return (Volume)(base.MoveSelectedTop());
		}

		public new Volume MoveSelectedUp()
		{
			return (Volume)(base.MoveSelectedUp());
		}

		public new Volume MoveSelectedDown()
		{
			return (Volume)(base.MoveSelectedDown());
		}

		public new Volume MoveSelectedBottom()
		{
			return (Volume)(base.MoveSelectedBottom());
		}
	}
}
