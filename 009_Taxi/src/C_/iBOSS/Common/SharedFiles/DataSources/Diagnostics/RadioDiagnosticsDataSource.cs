/*
 * Keeps a two-row radio diagnostics list. The constructor adds one row per RadioValueType, and
 * each Update overload rewrites the row whose id is that enum's integer: the status as a key
 * string, or the byte count as a decimal number.
 */
using System;
using Zaltelio.Data;
using static Zaltelio.Parameters.Globals;

namespace Zaltelio.Taxi.Data.Diagnostics
{
	internal class RadioDiagnosticsDataSource : DiagnosticsDataSource
	{
		public enum RadioValueType
		{
			Status,
			BytesReceived
		}

		public RadioDiagnosticsDataSource()
		{
			Add(new DiagnosticsDataRow((int)RadioValueType.Status, "RadioDiagnosticsScreen.Status", String.Empty, true));
			Add(new DiagnosticsDataRow((int)RadioValueType.BytesReceived, "RadioDiagnosticsScreen.BytesReceived", String.Empty, false));
		}

		public void Update(RadioStatus aStatus)
		{
			UpdateValue((int)RadioValueType.Status, GetRadioStatusString(aStatus));
		}

		public void Update(int aBytesReceived)
		{
			UpdateValue((int)RadioValueType.BytesReceived, aBytesReceived.ToString());
		}

		/// <summary>
		/// Any status other than NotConnected or Connected falls to the default and yields the
		/// unknown key, so a new RadioStatus member needs its own case here.
		/// </summary>
		private string GetRadioStatusString(RadioStatus aStatus)
		{
			switch (aStatus)
			{
				case RadioStatus.NotConnected:
					{
						return "RadioStatus.NotConnected";
					}
				case RadioStatus.Connected:
					{
						return "RadioStatus.Connected";
					}

				default:
					{
						return "RadioStatus.Unknown";
					}
			}
		}
	}
}
