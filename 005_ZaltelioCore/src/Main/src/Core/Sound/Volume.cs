/*
 * Models one adjustable volume channel as a table row, keeping the raw level and the mute flag
 * apart so that unmuting restores the earlier level. Level reads 0 while muted; NonMuteLevel
 * always returns the stored value. Changes reach listeners through VolumeChanged, which subclasses
 * can override.
 */
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Core.Sound
{
	public class Volume : TableDataRow
	{
		public delegate void LevelChangedDelegate( int aVolume );
		public event LevelChangedDelegate LevelChanged;

		private VolumeType iVolumeType;
		public VolumeType VolumeType
		{
			get { return iVolumeType; }
			set { iVolumeType = value; }
		}
		private int iLevel;  // 0-100%, 0=lowest volume, 100=loudest volume.
		public int Level
		{
			get { return iMute ? 0 : iLevel; }
		}
		public int NonMuteLevel
		{
			get { return iLevel; }
			// Stores the level even while muted but only notifies when unmuted, so a muted channel
			// stays silent.
			set { iLevel = value; if ( iMute == false ) VolumeChanged( iLevel ); }
		}
		private string iName;
		public string Name
		{
			// iName is a translation key, looked up on every read.
			get { return Locale.Current.Translations[iName]; }
		}
		private bool iMute;
		public bool Mute
		{
			get { return iMute; }
			set { iMute = value; VolumeChanged( Level ); }
		}

		public Volume(VolumeType aVolumeType, int aLevel, string aName, bool aMute)
		{
			iVolumeType = aVolumeType;
			iLevel = aLevel;
			iName = aName;
			iMute = aMute;
		}

		protected virtual void VolumeChanged( int aLevel )
		{
			if ( LevelChanged != null )
				LevelChanged( aLevel );
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			TableDataRowColumnCollection columns = new TableDataRowColumnCollection();
			string levelText = string.Format("{0}%", this.Level);

			columns.Add(new TableDataRowColumn(Name, TableDataRowColumn.TableDataType.Text));
			columns.Add(new TableDataRowColumn(levelText, TableDataRowColumn.TableDataType.Text));
			return columns;
		}
	}
}
