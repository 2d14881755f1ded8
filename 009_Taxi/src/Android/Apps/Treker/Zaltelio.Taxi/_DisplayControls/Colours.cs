namespace Zaltelio.Taxi.UI.Colours
{
	using System.Drawing;

	using Zaltelio.Parameters;
	using Zaltelio.Core.Gps;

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
				default:
					return Color.FromArgb(0, 0, 0);
			}
		}		
	}

    public class ModemStateColours
    {
        public static Color GetColour(GprsConnectionState aState)
        {
            switch (aState)
            {
                case GprsConnectionState.NotConnected:
                case GprsConnectionState.Off:
                    return Color.FromArgb(0, 0, 0);
                case GprsConnectionState.Starting:
                    return Color.FromArgb(255, 255, 255);
                case GprsConnectionState.In_a_call:
                case GprsConnectionState.SMS_sent:
                case GprsConnectionState.AttachingGprsService:
                    return Color.FromArgb(192, 192, 192);
                case GprsConnectionState.Downloading:
                case GprsConnectionState.Connecting:
                    return Color.FromArgb(255, 0, 255);
                case GprsConnectionState.Connected:
                    return Color.FromArgb(255, 0, 0);
                case GprsConnectionState.SynchronisingBinaryData:
                    return Color.FromArgb(255, 255, 0);
                case GprsConnectionState.SynchronisingPingData:
                    return Color.FromArgb(0, 255, 0);
                default:
                    return Color.FromArgb(0, 0, 0);
            }
        }
    }

}
