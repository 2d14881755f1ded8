// Stand-in for Android.Locations.GpsStatus (Mono.Android): only its NMEA listener interface.
namespace Android.Locations
{
    public sealed class GpsStatus : Java.Lang.Object
    {
        public interface INmeaListener
        {
            void OnNmeaReceived(long aTimestamp, string aNmea);
        }
    }
}
