using System;
using System.Linq;
using Zaltelio.Data;
using Zaltelio.Metrology.Storage;
using Zaltelio.Locales;
using Zaltelio.Metrology;

namespace Zaltelio.Taxi.Data.Diagnostics
{
	/// <summary>
	/// Take a download log entry and display it in a list
	/// </summary>
	class MeterLogDataRow : TableDataRow
	{
		/// <summary>
		/// Data
		/// </summary>
		private DateTime iDate;
		private string iItem;
		private string iInfo;

		/// <summary>
		/// Get date string
		/// </summary>
		public string Date
		{
			get { return Locale.Current.ToDateString(iDate); }
		}

		/// <summary>
		/// Get item string
		/// </summary>
		public string Item
		{
			get { return Locale.Current.Translations[iItem]; }
		}

		/// <summary>
		/// Get info string
		/// </summary>
		public string Info
		{
			get { return iInfo; }
		}

		/// <summary>
		/// Construct from log entry
		/// </summary>
		public MeterLogDataRow(DownloadLogEntry aEntry)
		{
			iDate = aEntry.Date;

			// Each known tag maps to a translation key and an info string. CRCs print as eight
			// upper-case hex digits, so a CRC of 0x1A2B shows as "00001A2B".
			switch (aEntry.EntryTag)
			{
				case DownloadLogEntry.Tag.Calibration:
					{
						iItem = "MeterDiagnostics.Calibration";
						iInfo = aEntry.Info;
						break;
					}
				case DownloadLogEntry.Tag.DllVersion:
					{
						iItem = "MeterDiagnostics.DllVersion";
						iInfo = String.Format("{0} - {1:X8}", aEntry.Info, aEntry.Crc);
						break;
					}
				case DownloadLogEntry.Tag.Class:
					{
						iItem = "MeterDiagnostics.Class";
						// Class entries show the Id, not Info, before the CRC.
						iInfo = String.Format("{0} - {1:X8}", aEntry.Id, aEntry.Crc);
						break;
					}
				case DownloadLogEntry.Tag.Tariff:
					{
						iItem = "MeterDiagnostics.Tariff";
						iInfo = String.Format("{0} - {1:X8}", aEntry.Info, aEntry.Crc);
						break;
					}
				// An unknown tag leaves item and info empty instead of throwing, so the row can
				// still be displayed.
				default:
					{
						iItem = String.Empty;
						iInfo = String.Empty;
						break;
					}
			}
		}

		/// <summary>
		/// Get table data from data source
		/// </summary>
		/// <returns>Colums</returns>
		public override TableDataRowColumnCollection GetTableData()
		{
			var columns = new TableDataRowColumnCollection();

			columns.Add(new TableDataRowColumn(Date, TableDataRowColumn.TableDataType.String));
			columns.Add(new TableDataRowColumn(Item, TableDataRowColumn.TableDataType.String));
			columns.Add(new TableDataRowColumn(iInfo, TableDataRowColumn.TableDataType.String));

			return columns;
		}
	}
}
