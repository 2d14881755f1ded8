// Stand-in for Android.Locations.ILocationListener and Availability (Mono.Android).
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location aLocation);
        void OnProviderDisabled(string aProvider);
        void OnProviderEnabled(string aProvider);
        void OnStatusChanged(string aProvider, Availability aStatus, Bundle aExtras);
    }
}
