/*
 * Maps GPS reader states and GPRS connection states to fixed RGB colours. There are two static
 * lookups, each a single switch. Any state that is not listed falls through to black.
 */
namespace Zaltelio.Taxi.UI.Colours
{
	using System.Drawing;

	using Zaltelio.Parameters;
	using Zaltelio.Core.Gps;

	/// <summary>
	/// Black covers every invalid-data state. Red covers not paired and not connected, grey covers
	/// no sentences received, magenta covers too many decode errors, yellow covers the startup
	/// states, and green covers the states with valid data.
	/// </summary>
	public class GpsStateColours
	{
		public static Color GetColour(GpsReader.GpsState aState)
		{
			switch (aState)
			{
				case GpsReader.GpsState.InvalidData:
				case GpsReader.GpsState.InvalidSentanceSize:
				case GpsReader.GpsState.TooManyNan:
					return Color.FromArgb(0, 0, 0);
				case GpsReader.GpsState.NotPaired:
				case GpsReader.GpsState.NotConnected:
					return Color.FromArgb(255, 0, 0);
				case GpsReader.GpsState.NoSentancesReceived:
					return Color.FromArgb(192, 192, 192);
				case GpsReader.GpsState.TooManyDecodeErrors:
					return Color.FromArgb(255, 0, 255);
				case GpsReader.GpsState.StartupNoData:
				case GpsReader.GpsState.StartupInvalidFix:
					return Color.FromArgb(255, 255, 0);
				case GpsReader.GpsState.NoSatelliteFix: //valid data, but just not valid fix
				case GpsReader.GpsState.Valid:
					return Color.FromArgb(0, 255, 0);
				// Black here means an unknown GPS state looks the same as the invalid-data states.
				default:
					return Color.FromArgb(0, 0, 0);
			}
		}		
	}

    public class ModemStateColours
    {
        /// <summary>
        /// Black covers disconnected or off, white covers starting, and grey covers the waiting and
        /// registering steps. Magenta covers requesting an address or connecting, red covers
        /// Connected, yellow covers ConnectedToBase, and green covers ACK_1.
        /// </summary>
        public static Color GetColour(GprsConnectionState aState)
        {
            switch (aState)
            {
                case GprsConnectionState.Disconnected:
                case GprsConnectionState.Off:
                    return Color.FromArgb(0, 0, 0);
                case GprsConnectionState.StartingModem:
                    return Color.FromArgb(255, 255, 255);
                case GprsConnectionState.WaitingModem:
                case GprsConnectionState.WaitingNetwork:
                case GprsConnectionState.Registering:
                    return Color.FromArgb(192, 192, 192);
                case GprsConnectionState.RequestingAddress:
                case GprsConnectionState.Connecting:
                    return Color.FromArgb(255, 0, 255);
                case GprsConnectionState.Connected:
                    return Color.FromArgb(255, 0, 0);
                case GprsConnectionState.ConnectedToBase:
                    return Color.FromArgb(255, 255, 0);
                case GprsConnectionState.ACK_1:
                    return Color.FromArgb(0, 255, 0);
                // As with the GPS lookup, an unlisted state returns black, the same as
                // Disconnected and Off.
                default:
                    return Color.FromArgb(0, 0, 0);
            }
        }
    }

}
