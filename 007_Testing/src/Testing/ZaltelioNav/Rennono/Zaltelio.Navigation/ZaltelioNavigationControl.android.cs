/*
 * Wraps a native-style map view as the in-app map and navigation control, and converts
 * milliarcsecond coordinates to the map's grid through a projection loaded from the map directory.
 * The constructor builds the view, registers its bitmaps, creates it against a chosen map folder
 * and records any error; most later calls check that recorded error and do nothing if creation
 * failed. Route work is asynchronous. Setting a destination or going off route asks the view to
 * calculate a route, and the results come back as numbered messages that are filtered by a route
 * serial before being forwarded to the base class.
 */
using System.IO;
using System.Collections.Generic;
using Zaltelio.Core.Text;
using Zaltelio.Geographic;
using Zaltelio.Geographic.Projections;
using Zaltelio.Parameters;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Zaltelio.Locales;
using Zaltelio.UI.Controls;
using Android.App;
using Android.Content;
using Android.Graphics;
using Drawing = System.Drawing;

namespace Zaltelio.Navigation
{
    public class ZaltelioNavigationControl : MapControl
    {
        /// <summary>
        /// Appended directly to the map directory, which GetMapDirectory returns with a trailing
        /// separator.
        /// </summary>
        private const string iProjectionFilename = @"MapInfo.dat";
        /// <summary>
        /// Passed to StartDriving when a fresh route starts; a recalculated route resumes without
        /// it.
        /// </summary>
        private const int iMaxRotationAngle = 10;          // Limit a rotated label to 10 degrees of tilt.
        
        /// <summary>
        /// Message codes are offsets from the Windows WM_USER base of 0x400;
        /// MsgWindow_MessageReceived switches on the first four of them.
        /// </summary>
        private const int WM_USER = 0x400;
        private const int MsgOffRoute = WM_USER;
        private const int MsgAtDestination = WM_USER + 1;
        private const int MsgSetDestination = WM_USER + 2;
        private const int MsgRouteCalculated = WM_USER + 3;
        private const int MsgReadyToDraw = WM_USER + 4;
        private const int MsgReadyToPaint = WM_USER + 5;

        private Projection iProjection;

        /// <summary>
        /// Set when an off-route message triggers a recalculation, so the next successful route
        /// result resumes driving instead of starting it; it is also passed to the base handler.
        /// </summary>
        private bool iRecalculatingRoute;
        /// <summary>
        /// Route generation counter: messages whose wParam is below it are dropped as stale. It is
        /// raised before a CalculateRoute call and then takes the wParam of each route-calculated
        /// message.
        /// </summary>
        private int iRouteSerial;
        /// <summary>
        /// None means both the view and the projection were created; the guarded methods check this
        /// before touching the view.
        /// </summary>
        private MapViewControl.MapError iCreationError;

        /// <summary>
        /// Translates the app's icon enum to the view's; only five types are mapped, and looking up
        /// any other value throws KeyNotFoundException.
        /// </summary>
        private Dictionary<MapIconType, MapViewControl.MapIconType> iMapIcon;

        private MapViewControl iMap;
        /// <summary>
        /// Fifty-slot buffer handed to the view by GetDiagnosticCounters.
        /// </summary>
        private int[] iDiagnosticCounters;

        private bool iDemonstrationMode;

        #region " Construction "

        public override bool CreatedSuccessfully
        {
            get
            {
                if (iCreationError != MapViewControl.MapError.None)
                    return false;
                else
                    return true;
            }
        }

        public override string CreationErrorText
        {
            get
            {
                return GetCreationErrorText();
            }
        }

        public ZaltelioNavigationControl(string aMapsDirectory, 
                                        string aMapName, 
                                        string aNavigationVoiceDirectory,
                                        string aLogDirectory)
        {
            // Create a new diagnostic counters array.
            iDiagnosticCounters = new int[50];

            // Make this instance global as it would appear that the native
            // windows control messaging system calls back into our CE
            // platform freeware GPS implementation.
            MapControl.Instance = this;

            iMap = new MapViewControl(AndroidAppContext.MainActivity, null);

            // Lets the view request a redraw of this control through PostInvalidate.
            iMap.InvalidateParent = base.PostInvalidate;

            SuspendLayout();
            iMap.Layout(0, 0, 50, 50);  //This is needed to start the map with some initial values.
            ResumeLayout();
            
            //before calling Create() we need to add the bitmaps needed for display in a dictionary
            Dictionary<string, object> maps = OpSystem.Current.LoadNavigationImages();
            // Entries whose value is not a Bitmap are skipped.
            foreach (KeyValuePair<string,object> map in maps)
            {
                if(map.Value is Bitmap)
                {
                    iMap.AddBitmap(map.Key, (Bitmap)map.Value);
                }
            }



            
            // Falls back to another folder when the named map is missing; see GetMapDirectory.
            string mapDirectory = GetMapDirectory(aMapsDirectory, aMapName);
            

            
            MapViewOpSystem opSystem = new MapMobileOpSystem();
            // The result decides whether the control is usable; the delegate routes the view's
            // route and destination messages into MsgWindow_MessageReceived.
            iCreationError = iMap.Create(mapDirectory, aLogDirectory, DeviceSecurity.Current.RDLoggingEnabled, new MapMessageHandler.MessageReceivedDelegate(MsgWindow_MessageReceived), opSystem);

            
           
            // Voice, distance units and driving side are applied only when the view was created.
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.SetVoice(aNavigationVoiceDirectory);

                // Set the distance to kilometers or miles.
                bool kilometres = !Locale.Current.UseMiles;
                string amendmentText = kilometres ? Locale.Current.Translations["MapScreen.EtaKmLabel"] : Locale.Current.Translations["MapScreen.EtaMilesLabel"];
                iMap.SetMetricDistance(kilometres, amendmentText);

                // Set the navigation mode.
                iMap.DriveOnLeft(Locale.Current.DriveOnLeft);
            }


            // Starting at zero, the serial lets through any message whose wParam is zero or more.
            iRouteSerial = 0;

            // Create a map between our MapIconType types and the type values
            // used by the navigation control.
            iMapIcon = new Dictionary<MapIconType, MapViewControl.MapIconType>();
            iMapIcon.Add(MapIconType.Pickup, MapViewControl.MapIconType.Pickup);
            iMapIcon.Add(MapIconType.Destination, MapViewControl.MapIconType.Destination);
            iMapIcon.Add(MapIconType.GpsTarget, MapViewControl.MapIconType.GpsTarget);
            iMapIcon.Add(MapIconType.Recalculating, MapViewControl.MapIconType.Recalculating);
            // A missing projection is recorded as an error only when creation otherwise succeeded,
            // so an earlier view error is kept.
            iMapIcon.Add(MapIconType.TargetMarker, MapViewControl.MapIconType.TargetMarker);

            // Create the projection.
            if (!CreateProjection(mapDirectory))
                if (iCreationError == MapViewControl.MapError.None) iCreationError = MapViewControl.MapError.MissingProjectionFile;
        }
        #endregion

        #region " Methods "

        /// <summary>
        /// Lays the view over this control's bounds once the base control exists, then sets a
        /// starting scale.
        /// </summary>
        public override void Create()
        {
            // Call the native windows create.
            base.Create();

            SuspendLayout();
            iMap.Layout(Left, Top, Right, Bottom);
            // Scale the map so that the smallest dimension can be covered if the screen turns through 45 degrees.
             
            int initialScale = (2 * iMap.Width + iMap.Height) / 67;
            // The scale is (2 × width + height) / 67 with integer division; for example, a 480 by
            // 800 view gives (960 + 800) / 67 = 26.
            iMap.SetScale(initialScale);
            ResumeLayout();

        }

        /// <summary>
        /// Uses the requested map folder if it exists; otherwise the first subfolder of the maps
        /// folder, otherwise the maps folder itself, or an empty string when the maps folder is
        /// missing. The chosen path is passed through Utility.AppendPathSeparator. For example, if
        /// "maps/UK" is missing and "maps" holds only "EU", the result is "maps/EU" plus the
        /// separator.
        /// </summary>
        public override string GetMapDirectory(string aMapsDirectory, string aMapName)
        {
            string mapDirectory = System.IO.Path.Combine(aMapsDirectory, aMapName);

            // Check that this map directory exists.
            if (!Directory.Exists(mapDirectory))
            {
                // Look for any map, first directory will do.
                if (Directory.Exists(aMapsDirectory))
                {
                    // Which subfolder comes first depends on the order the file system returns.
                    string[] dir = Directory.GetDirectories(aMapsDirectory);
                    if (dir.Length > 0)
                        mapDirectory = dir[0];
                    else
                        mapDirectory = aMapsDirectory;
                }
                else
                    mapDirectory = string.Empty;
            }

            return Utility.AppendPathSeparator(mapDirectory);
        }
        public override void SetDayMap()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
              iMap.SetDayColours();
            }
        }

        public override void SetNightMap()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
              iMap.SetNightColours();
            }
        }

        /// <summary>
        /// Healthy only if creation succeeded and the view also reports healthy; the short circuit
        /// keeps a failed view from being queried.
        /// </summary>
        public override bool CheckHealthy()
        {
            return iCreationError == MapViewControl.MapError.None && iMap.CheckHealthy();
        }

        public override void UpdateGpsPosition(long aLatitudeInMilliarcSecs, long aLongitudeInMilliarcSecs, double aHeading, int aSpeedInMetresPerSec)
        {
            // Real fixes are ignored in demonstration mode so the test harness drives the vehicle,
            // and they are also skipped when no projection exists.
            if (iCreationError == MapViewControl.MapError.None && iProjection != null && !iDemonstrationMode)
            {
                // ToGridReference takes latitude first, then longitude, both in milliarcseconds.
                GridReference gridReference = iProjection.ToGridReference((double)aLatitudeInMilliarcSecs, (double)aLongitudeInMilliarcSecs);
                // Heading and speed are truncated toward zero by the int casts.
                iMap.SetVehiclePosition(gridReference.X, gridReference.Y, (int)aHeading, (int)aSpeedInMetresPerSec);
            }
        }

        public override void ZoomIn()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
              iMap.ZoomIn();
            }
        }

        public override void ZoomOut()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
              iMap.ZoomOut();
            }
        }

        /// <summary>
        /// Packs the flags into a bit mask: 1 lock, 2 north up, 4 3D, 8 ETA, 16 next turn, 32
        /// left-hand driving. For example, lock plus ETA in a left-driving locale gives 1 | 8 | 32
        /// = 41.
        /// </summary>
        public override void SetMapConfig(bool aLockToVehicle, bool aOrientNorth, bool aView3d, bool aShowEta, bool aShowNextTurn)
        {
            // NB the state of the st,n,s key and the voice key are done in the platform freeware.
            int mapControlConfig = aLockToVehicle ? 1 : 0;
            if (aOrientNorth)
                mapControlConfig = mapControlConfig | 2;

            if (aView3d)
                mapControlConfig = mapControlConfig | 4;

            if (aShowEta)
                mapControlConfig = mapControlConfig | 8;

            if (aShowNextTurn)
                mapControlConfig = mapControlConfig | 16;

            if (Locale.Current.DriveOnLeft)
                mapControlConfig = mapControlConfig | 32;

            iMap.SetMapConfig(mapControlConfig);
        }

        public override void SetOrientatedNorth(bool aValue)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.SetOrientatedNorth(aValue);
            }
        }

        public override bool IsOrientatedNorth()
        {
            return iCreationError == MapViewControl.MapError.None && iMap.IsOrientatedNorth();
        }

        public override void Set3dView(bool aValue)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.Set3dView(aValue);
            }
        }

        public override void LockToVehicle()
        {
            if (iMap != null && iCreationError == MapViewControl.MapError.None)
            {
                iMap.LockMapToVehicle();
            }
        }

        public override void UnlockMap()
        {
            if (iMap != null && iCreationError == MapViewControl.MapError.None)
            {
                iMap.UnlockMap();
            }
        }

        public override void CentreMap()
        {
            if (iMap != null && iCreationError == MapViewControl.MapError.None)
            {
                iMap.CentreMap();
            }
        }

        /// <summary>
        /// The parameters arrive longitude first, but the projection takes latitude first, so they
        /// are swapped in the call; the same holds in DisplayMapIcon, SetDestination and
        /// StartSelectLocationMode.
        /// </summary>
        public override void LockMapTo(int aLongitudeMillarcSeconds, int aLatitudeMilliarcSeconds)
        {
            if (iCreationError == MapViewControl.MapError.None && iProjection != null)
            {

                GridReference gridReference = iProjection.ToGridReference((double)aLatitudeMilliarcSeconds, (double)aLongitudeMillarcSeconds);
                
                    iMap.LockMapTo(gridReference.X, gridReference.Y);

                    // Forces a redraw so the new centre shows at once.
                    iMap.Invalidate();

            }
        }

        public override void DisplayMapIcon(MapIconType aMapIcon, int aLongitudeMillarcSeconds, int aLatitudeMilliarcSeconds)
        {
            if (iCreationError == MapViewControl.MapError.None && iProjection != null)
            {
                // Throws if the icon type is not one of the five mapped in the constructor.
                MapViewControl.MapIconType iconType = iMapIcon[aMapIcon];

                GridReference gridReference = iProjection.ToGridReference((double)aLatitudeMilliarcSeconds, (double)aLongitudeMillarcSeconds);
                iMap.DisplayMapIcon(iconType, gridReference.X, gridReference.Y);
            }
        }

        public override void RemoveMapIcon(MapIconType aMapIcon)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                MapViewControl.MapIconType iconType = iMapIcon[aMapIcon];
                iMap.RemoveMapIcon(iconType);
            }
        }

        /// <summary>
        /// Only hands the destination to the view; the view answers with a set-destination message,
        /// and Map_NavigateDestinationSet then asks for a route.
        /// </summary>
        public override void SetDestination(int aLongitudeMillarcSeconds, int aLatitudeMilliarcSeconds)
        {
            if (iCreationError == MapViewControl.MapError.None && iProjection != null)
            {
                GridReference gridReference = iProjection.ToGridReference((double)aLatitudeMilliarcSeconds, (double)aLongitudeMillarcSeconds);

                iMap.SetDestination(gridReference.X, gridReference.Y);
            }
        }

        /// <summary>
        /// Stops guidance, drops the route and redraws; the route serial is left as it is.
        /// </summary>
        public override void StopNavigation()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.StopDriving();
                iMap.ClearRoute();
                iMap.Invalidate();
            }
        }

        public override void StartSelectLocationMode()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.StartSelectLocationMode();
            }
        }

        public override void StartSelectLocationMode(int aLongitudeMillarcSecs, int aLatitudeMillarcSecs)
        {
            if (iCreationError == MapViewControl.MapError.None && iProjection != null)
            {
                GridReference gridReference = iProjection.ToGridReference((double)aLatitudeMillarcSecs, (double)aLongitudeMillarcSecs);
                iMap.StartSelectLocationMode(gridReference.X, gridReference.Y);
            }
        }

        public override void EndSelectLocationMode()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.EndSelectLocationMode();
            }
        }

        /// <summary>
        /// Reads the view's selected grid point and converts it back to milliarcseconds. A
        /// selection at (0, 0) counts as none, and the method then returns false with the ref
        /// arguments unchanged.
        /// </summary>
        public override bool GetSelectedLocation(ref int aLongitudeMillarcSecs, ref int aLatitudeMillarcSecs)
        {
            if (iCreationError == MapViewControl.MapError.None && iProjection != null)
            {
                int mapX = 0, mapY = 0;
                iMap.GetSelectedLocation(ref mapX, ref mapY);
                if (mapX != 0 || mapY != 0)
                {
                    GridReference gridReference = new GridReference(mapX, mapY);
                    GeodeticCoordinate coordinates = iProjection.ToLatLong(gridReference);
                    aLatitudeMillarcSecs = coordinates.Latitude.MilliarcSeconds;
                    aLongitudeMillarcSecs = coordinates.Longitude.MilliarcSeconds;
                    return true;
                }
            }

            return false;
        }

        public override void SetVoiceLevel(int aLevel)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.SetVoiceLevel(aLevel);
            }
        }

        /// <summary>
        /// Points aValues at this control's own 50-element buffer before the view fills it, so
        /// callers get the same array each time; the return value comes from the view.
        /// </summary>
        public override int GetDiagnosticCounters(ref int[] aValues)
        {
            aValues = iDiagnosticCounters;
            return iMap.GetDiagnosticCounters(ref aValues);
        }

        /// <summary>
        /// Starts the view's test harness and sets the flag that makes UpdateGpsPosition ignore
        /// real fixes until StopDemonstration.
        /// </summary>
        public override void StartDemonstration()
        {
          if (iCreationError == MapViewControl.MapError.None)
          {
            iMap.StartTestHarness();
            iDemonstrationMode = true;
          }
        }

        public override void StopDemonstration()
        {
          if (iCreationError == MapViewControl.MapError.None)
          {
            iMap.StopTestHarness();
            iDemonstrationMode = false;
          }
        }

        public override void OnMapMouseDown(int aScreenX, int aScreenY)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.OnMouseDown(aScreenX, aScreenY);
            }
        }

        public override void OnMapMouseUp(int aScreenX, int aScreenY)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.OnMouseUp(aScreenX, aScreenY);
            }
        }

        public override void OnMapMouseMove(int aScreenX, int aScreenY)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                iMap.OnMouseMove(aScreenX, aScreenY);
            }
        }

        protected override void OnPaint(Drawing.Graphics aGraphics, int aX, int aY)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                // The offset given by the caller is stored on the view before it draws onto the
                // Android canvas carried by the graphics object.
                this.iMap.DrawingOffset.Set(aX, aY);
                this.iMap.Draw(aGraphics.Canvas);
            }
        }

        protected override void OnResized(Drawing.Size newSize, Drawing.Size oldSize)
        {
            // The base handles the resize first; the new bounds are then passed to the view, which
            // is told that it moved.
            base.OnResized(newSize, oldSize);

            if (iCreationError == MapViewControl.MapError.None)
            {
              iMap.Layout(Left, Top, Right, Bottom);
              iMap.OnMapControlMoved();
            }
        }

        /// <summary>
        /// Builds the path by plain concatenation and relies on the trailing separator from
        /// GetMapDirectory. Returns false if the file is missing or the factory throws; iProjection
        /// then stays null, so the coordinate-based methods do nothing.
        /// </summary>
        private bool CreateProjection(string aMapDataDirectory)
        {
          bool created = false;

          try
          {
            string file = string.Format("{0}{1}",
                                        aMapDataDirectory,
                                        iProjectionFilename);

            if (File.Exists(file))
            {
              iProjection = ProjectionFactory.Instance.CreateFromFile(file);
              created = true;
            }
          }
          catch
          {
            // Fall through.
          }

          return created;
        }


        /// <summary>
        /// Maps creation errors to fixed key-like strings; None and any unlisted value give an
        /// empty string.
        /// </summary>
        private string GetCreationErrorText()
        {
            switch (iCreationError)
            {
                case MapViewControl.MapError.UnableToOpenBinaryDataFiles:
                    return "MapError.UnableToOpenBinaryDataFiles";
                case MapViewControl.MapError.ErrorReadingBinaryDataFiles:
                    return "MapError.ErrorReadingBinaryDataFiles";
                case MapViewControl.MapError.MapDataIncompatible:
                    return "MapError.MapDataIncompatible";
                case MapViewControl.MapError.MissingProjectionFile:
                    return "MapError.MissingProjectionFile";
                default:
                    return string.Empty;
            }
        }

        #endregion
        
        /// <summary>
        /// True for the shortest-time and the shortest-and-fuel-saving objectives; this is the flag
        /// that CalculateRoute receives.
        /// </summary>
        private bool QueryObjectiveShortestRoute()
        {
            return (Zaltelio.Parameters.Configuration.Current.Map.NavigationObjective == MapParameters.NavObjective.ShortestTime) ||
                   (Zaltelio.Parameters.Configuration.Current.Map.NavigationObjective == MapParameters.NavObjective.ShortestAndMostFuelSaving);

        }
        #region NavigationAppController Event Delegates

        private void Map_HandleOffRoute()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                // Inform the navigation software indirectly
                // by ordering the map to recalculate and
                // display the new route.
                // It is necessary to delegate calculating the
                // new route to MapLib because the original
                // route remains active and any sent
                // guidance instructions may relate to the
                // old route.
                HandleOffRoute();
                // Marks the next route result as a recalculation so that guidance resumes rather
                // than restarts.
                iRecalculatingRoute = true;
                // Raising the serial before the request makes any message still tagged with the
                // old serial fail the staleness check.
                iRouteSerial++;
                iMap.CalculateRoute(QueryObjectiveShortestRoute());
            }
        }

        private void Map_HandleAtDestination()
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                // Tell the map app to stop speaking guidance messages.
                iMap.StopDriving();
                // The view stops speaking before the base class is told of the arrival.
                base.HandleAtDestination();
            }
        }

        private void Map_NavigateDestinationSet(bool aSuccess)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                // The base is told of every result, but a route is requested only when the
                // destination was accepted.
                base.HandleDestinationSet(aSuccess);

                // Ask the map app to calculate a route (signalled by a MsgRouteCalculated message).
                if (aSuccess)
                {
                    iRouteSerial++;
                    iMap.CalculateRoute(QueryObjectiveShortestRoute());
                }
            }
        }

        private void Map_RouteCalculated(bool aSuccess)
        {
            if (iCreationError == MapViewControl.MapError.None)
            {
                // Passing the flag lets the base tell a fresh route from a recalculation.
                base.HandleRouteCalculated(aSuccess, iRecalculatingRoute);

                // Ask the map control to start voice guidance.
                // Specify the maximum tilt of road name texts.
                if (aSuccess)
                {
                    // If calculation fails, the flag stays set, so the next successful result
                    // resumes driving instead of starting it.
                    if (iRecalculatingRoute)
                    {
                        iMap.ResumeDriving();
                        iRecalculatingRoute = false;
                    }
                    else
                        iMap.StartDriving(iMaxRotationAngle);
                }

                // The map follows the vehicle only while valid GPS is being received, whether or
                // not the route succeeded.
                if (iReceivingValidGps)
                {
                    iMap.LockMapToVehicle();
                }

                // The recalculating icon is removed after both success and failure.
                iMap.RemoveMapIcon(MapViewControl.MapIconType.Recalculating);
            }
        }

        private void MsgWindow_MessageReceived(int aMessage, int aLParam, int aWParam)
        {
            // wParam carries the serial of the route the message belongs to. For example, after
            // two requests iRouteSerial is 2, so a late message with wParam 1 is ignored here.
            if (aWParam < iRouteSerial)
                return;

            switch (aMessage)
            {
                case MsgOffRoute:
                    Map_HandleOffRoute();
                    break;
                case MsgAtDestination:
                    Map_HandleAtDestination();
                    break;
                case MsgSetDestination:
                    // A positive lParam means the destination was accepted; zero or a negative
                    // value means it failed.
                    bool success = (aLParam <= 0) ? false : true;
                    Map_NavigateDestinationSet(success);
                    break;
                case MsgRouteCalculated:
                    int route = aLParam;
                    // A non-negative lParam is a valid route; a negative one means calculation
                    // failed.
                    bool isRouteValid = (route >= 0) ? true : false;
                    Map_RouteCalculated(isRouteValid);
                    // After a route result the serial takes the message's wParam, which has passed
                    // the check and so is at least the current serial.
                    iRouteSerial = aWParam;
                    break;
            }
        }
        #endregion
    }
}
