// Stand-in for Android.Locations.LocationManager (Mono.Android): no location until the host feeds one.
using System.Collections.Generic;

namespace Android.Locations
{
    [Android.Content.SystemService("location")]
    public class LocationManager : Java.Lang.Object
    {
        private LocationManager()
        {
        }

        private readonly object iLock = new object();
        private readonly Dictionary<ILocationListener, List<string>> iListeners = new Dictionary<ILocationListener, List<string>>();
        private readonly Dictionary<string, Location> iLastKnown = new Dictionary<string, Location>();

        public Location GetLastKnownLocation(string aProvider)
        {
            // An unknown provider gives null here; Android throws an IllegalArgumentException for
            // a provider that does not exist.
            lock (iLock)
            {
                Location location;
                return iLastKnown.TryGetValue(aProvider, out location) ? location : null;
            }
        }

        /// <summary>
        /// The minimum time and distance are ignored, so each fed fix reaches the listener; Android
        /// throttles updates by them.
        /// </summary>
        public void RequestLocationUpdates(string aProvider, long aMinTimeMs, float aMinDistanceMetres, ILocationListener aListener)
        {
            lock (iLock)
            {
                List<string> providers;
                if (!iListeners.TryGetValue(aListener, out providers))
                {
                    providers = new List<string>();
                    iListeners[aListener] = providers;
                }
                if (!providers.Contains(aProvider))
                {
                    providers.Add(aProvider);
                }
            }
        }

        public void RemoveUpdates(ILocationListener aListener)
        {
            lock (iLock)
            {
                iListeners.Remove(aListener);
            }
        }

        // No NMEA sentences come: nothing feeds them.
        public bool AddNmeaListener(GpsStatus.INmeaListener aListener)
        {
            return true;
        }

        public void RemoveNmeaListener(GpsStatus.INmeaListener aListener)
        {
        }

        /// <summary>The host's feed: a fix from a provider, passed to the listeners that asked for it.</summary>
        public void FeedLocation(Location aLocation)
        {
            List<ILocationListener> listeners = new List<ILocationListener>();
            lock (iLock)
            {
                iLastKnown[aLocation.Provider] = aLocation;
                foreach (KeyValuePair<ILocationListener, List<string>> pair in iListeners)
                {
                    if (pair.Value.Contains(aLocation.Provider))
                    {
                        listeners.Add(pair.Key);
                    }
                }
            }
            foreach (ILocationListener listener in listeners)
            {
                listener.OnLocationChanged(aLocation);
            }
        }
    }
}
