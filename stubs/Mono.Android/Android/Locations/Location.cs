// Stand-in for Android.Locations.Location (Mono.Android): one fix from a location provider.
namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string aProvider)
        {
            Provider = aProvider;
        }

        public string Provider { get; }
        public float Accuracy { get; set; }
        /// <summary>UTC time in milliseconds since 1970.</summary>
        public long Time { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres per second.</summary>
        public float Speed { get; set; }
        /// <summary>Degrees east of true north.</summary>
        public float Bearing { get; set; }
    }
}
