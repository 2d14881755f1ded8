namespace Zaltelio.UI.Controls
{
    // A GPS navigation map control.
    public class MapControl : Control
    {
        // Map icons.
        public enum MapIconType : int
        {
            /// <summary>
            /// Only Pickup is pinned to 0 and the rest follow in declaration order, so inserting a
            /// member renumbers every member after it.
            /// </summary>
            Pickup = 0,
            Destination,
            Emergency,
            Marker,
            Passenger,
            GpsTarget,
            Recalculating,
            TargetMarker
        }

        // Called when moving off-route whilst navigating.
        public event OnOffRouteDelegate OffRoute;

        // Called when at destination before switching navigation off after a short delay.
        public event OnAtDestinationDelegate AtDestination;

        // Called when a navigation destination has been set.
        public event OnNavigateDestinationSetDelegate NavigateDestinationSet;

        // Called when a navigation destination route has been calculated.
        public event OnRouteCalculatedDelegate RouteCalculated;

        // The current map instance.
        public static MapControl Instance = null;
        
        // Whether the device is receiving and acting upon valid GPS signals.
        public bool ReceivingValidGps
        {
            get
            {
                return iReceivingValidGps;
            }
            set
            {
                // Unlike SetReceivingValidGps, this setter only stores the flag and never relocks
                // the map onto the vehicle.
                iReceivingValidGps = value;
            }
        }

        // Whether the map was created successfully.
        public virtual bool CreatedSuccessfully
        {
            get
            {
                // The base map is never created, so ShowMap has no effect unless a subclass
                // overrides this.
                return false;
            }
        }

        // The text describing why the map could not be created.
        public virtual string CreationErrorText
        {
            get
            {
                return "No diagnostics available";
            }
        }

        // Whether the device is receiving and acting upon valid GPS signals.
        protected bool iReceivingValidGps = true;

        // Constructor.
        public MapControl()
        {
            // Each new map replaces the static Instance, so it always refers to the most recently
            // constructed map, whether or not that one was created successfully.
            MapControl.Instance = this;
        }

        // Hides the map.
        public void HideMap()
        {
            this.Visible = false;
        }

        // Shows the map if it was created successfully.
        public void ShowMap()
        {
            // A map that failed to create stays hidden, because showing it would display an empty
            // or broken control.
            if (CreatedSuccessfully)
            {
                this.Visible = true;
            }
        }

        // Creates the map.
        public virtual void Create() { }

        // Gets the path of the directory containing the device's maps.
        public virtual string GetMapDirectory(string aMapsDirectory, string aMapName)
        {
            // The base implementation ignores both arguments and returns a fixed path.
            return "\\Storage Card\\";
        }

        // Sets the day map.
        public virtual void SetDayMap() { }

        // Sets the night map.
        public virtual void SetNightMap() { }

        // Sets whether the device is receiving valid GPS signals.
        public void SetReceivingValidGps(bool aValidGps)
        {
            // Only a change of state acts: regaining GPS relocks the map onto the vehicle, losing
            // it just records the flag, and repeating the current value does nothing.
            if (iReceivingValidGps != aValidGps)
            {
                iReceivingValidGps = aValidGps;

                if (iReceivingValidGps)
                {
                    LockToVehicle();    // restart the map
                }
            }
        }

        // Returns whether the map control's internal state is healthy.
        // False means the map needs re-creating.
        public virtual bool CheckHealthy()
        {
            // The base map always reports healthy, so it never asks to be re-created.
            return true;
        }

        // Called when the map mouse is down.
        public virtual void OnMapMouseDown(int aScreenX, int aScreenY) { }

        // Called when the map mouse is up.
        public virtual void OnMapMouseUp(int aScreenX, int aScreenY) { }

        // Called when the map mouse is moved.
        public virtual void OnMapMouseMove(int aScreenX, int aScreenY) { }

        // Updates the GPS position.
        public virtual void UpdateGpsPosition(long aLatitudeInMilliarcSecs, long aLongitudeInMilliarcSecs, double aHeading, int aSpeedInMetresPerSec) { }

        // Zooms the map in.
        public virtual void ZoomIn() { }

        // Zooms the map out.
        public virtual void ZoomOut() { }

        // Change the map orientation mode.
        public virtual void SetOrientatedNorth(bool aValue) { }

        // Checks if the map is orientated to north.
        public virtual bool IsOrientatedNorth() { return false; }

        // Change the map view mode 3d or 2d.
        public virtual void Set3dView(bool aValue) { }

        // Set map configuration.
        public virtual void SetMapConfig(bool aLockToVehicle, bool aOrientNorth, bool aView3d, bool aShowEta, bool aShowNextTurn) { }

        // Makes the map centre on the vehicle.
        public virtual void LockToVehicle() { }

        // Unlocks the map from the vehicle.
        public virtual void UnlockMap() { }

        // Centres the map on the last known position.
        public virtual void CentreMap() { }

        // Locks the map on to the specified location.
        // Does not change the map's orientation.
        public virtual void LockMapTo(int aLongitudeMilliarcSeconds, int aLatitudeMilliarcSeconds) { }

        // Displays a map icon of the specified type at the specified location.
        public virtual void DisplayMapIcon(MapIconType aMapIcon, int aLongitudeMilliarcSeconds, int aLatitudeMilliarcSeconds) { }

        // Removes a map icon from the map.
        public virtual void RemoveMapIcon(MapIconType aMapIcon) { }

        // Sets the specified location as the destination, with full navigation ON.
        public virtual void SetDestination(int aLongitudeMilliarcSeconds, int aLatitudeMilliarcSeconds) { }

        // Stops all navigation on the map.
        public virtual void StopNavigation() { }


        // Starts mode when user can select location on map
        // Selected position can be obtained via GetSelectedLocation()
        public virtual void StartSelectLocationMode() { }

        // Same as StartSelectLocationMode() but additionaly sets start position
        public virtual void StartSelectLocationMode(int aLongitudeMillarcSecs, int aLatitudeMillarcSecs) { }

        // Close mode Select Location Mode
        public virtual void EndSelectLocationMode() { }

        // Gets position selected in Select Location Mode
        public virtual bool GetSelectedLocation(ref int aLongitudeMillarcSecs, ref int aLatitudeMillarcSecs) { return false; }

        // Set the turn by turn voice level
        public virtual void SetVoiceLevel(int aLevel) { }

        // Gets the map control's diagnostic counters.
        public virtual int GetDiagnosticCounters(ref int[] aValues) { return 0; }

        // Starts the demonstration mode where the map GPS data is provided by GPS simulator route.
        public virtual void StartDemonstration() { }

        // Stops the demonstration mode.
        public virtual void StopDemonstration() { }

        // Called to notify the app that we have moved off-route whilst navigating.
        protected void HandleOffRoute()
        {
            // Raising is skipped when nobody has subscribed, since invoking a null event would
            // throw.
            if (OffRoute != null)
            {
                OffRoute();
            }
        }

        // Called when we arrive at the destination.
        protected void HandleAtDestination()
        {
            if (AtDestination != null)
            {
                AtDestination();
            }
        }

        // Called to notify the app that we attempted to set the navigation destination.
        // If aSuccess is true, we were able to set it.
        protected void HandleDestinationSet(bool aSuccess)
        {
            // aSuccess is passed through so listeners are told about failed attempts as well as
            // successful ones.
            if (NavigateDestinationSet != null)
            {
                NavigateDestinationSet(aSuccess);
            }
        }

        // Called to notify the app that we calculated a new navigation destination route.
        // If aRecalculatingRoute is true, this is a recalculation of the current route.
        protected void HandleRouteCalculated(bool aSuccess, bool aRecalculatingRoute)
        {
            if (RouteCalculated != null)
            {
                RouteCalculated(aSuccess, aRecalculatingRoute);
            }
        }
    }
}
