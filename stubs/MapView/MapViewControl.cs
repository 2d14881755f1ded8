// Stand-in for the native map engine's MapViewControl, a renderer: a View that keeps the state the program's
// calls give it (map, view, vehicle, icons, destination, route and guidance) and draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Zaltelio
{
    public class MapViewControl : View
    {
        public enum MapError
        {
            None,
            MissingProjectionFile,
            UnableToOpenBinaryDataFiles,
            ErrorReadingBinaryDataFiles,
            MapDataIncompatible
        }

        public enum MapIconType
        {
            Pickup,
            Destination,
            GpsTarget,
            Recalculating,
            TargetMarker
        }

        private readonly Dictionary<string, Bitmap> iBitmaps = new Dictionary<string, Bitmap>();
        private readonly Dictionary<MapIconType, System.Drawing.Point> iIcons = new Dictionary<MapIconType, System.Drawing.Point>();
        private MapMessageHandler iMessageHandler;

        public MapViewControl(Context context, IAttributeSet attrs) : base(context)
        {
        }

        // Asked to redraw the control that shows this view.
        public Action InvalidateParent { get; set; }

        // Where the control draws the view on its canvas.
        public Point DrawingOffset { get; } = new Point();

        public string MapDirectory { get; private set; }
        public string VoiceDirectory { get; private set; }
        public bool MetricDistance { get; private set; }
        public string DistanceText { get; private set; }
        public bool DrivingOnLeft { get; private set; }
        public bool NightColours { get; private set; }
        public int Scale { get; private set; }
        public int MapConfig { get; private set; }
        public bool View3d { get; private set; }
        public bool LockedToVehicle { get; private set; }
        public System.Drawing.Point Vehicle { get; private set; }
        public System.Drawing.Point LockedTo { get; private set; }
        public System.Drawing.Point? Destination { get; private set; }
        public bool Driving { get; private set; }
        public bool SelectingLocation { get; private set; }
        public int VoiceLevel { get; private set; }
        public bool TestHarnessRunning { get; private set; }

        public void AddBitmap(string aName, Bitmap aBitmap)
        {
            iBitmaps[aName] = aBitmap;
        }

        // Opens the map in aMapDirectory; the engine's messages come through the handler aOpSystem makes.
        public MapError Create(string aMapDirectory, string aLogDirectory, bool aLoggingEnabled,
                               MapMessageHandler.MessageReceivedDelegate aMessageReceived, MapViewOpSystem aOpSystem)
        {
            MapDirectory = aMapDirectory;
            iMessageHandler = aOpSystem.CreateMessageHandler(new AppPainter());
            iMessageHandler.MessageReceived += aMessageReceived;
            return Directory.Exists(aMapDirectory) ? MapError.None : MapError.UnableToOpenBinaryDataFiles;
        }

        public bool CheckHealthy()
        {
            return MapDirectory != null;
        }

        public void SetVoice(string aVoiceDirectory)
        {
            VoiceDirectory = aVoiceDirectory;
        }

        public void SetVoiceLevel(int aLevel)
        {
            VoiceLevel = aLevel;
        }

        public void SetMetricDistance(bool aKilometres, string aText)
        {
            MetricDistance = aKilometres;
            DistanceText = aText;
        }

        public void DriveOnLeft(bool aDriveOnLeft)
        {
            DrivingOnLeft = aDriveOnLeft;
        }

        public void SetDayColours()
        {
            NightColours = false;
        }

        public void SetNightColours()
        {
            NightColours = true;
        }

        public void SetScale(int aScale)
        {
            Scale = aScale;
        }

        public void ZoomIn()
        {
            Scale = Math.Max(1, Scale / 2);
        }

        public void ZoomOut()
        {
            Scale = Scale * 2;
        }

        public void SetMapConfig(int aConfig)
        {
            MapConfig = aConfig;
        }

        public void SetOrientatedNorth(bool aValue)
        {
            MapConfig = aValue ? MapConfig | 2 : MapConfig & ~2;
        }

        public bool IsOrientatedNorth()
        {
            return (MapConfig & 2) != 0;
        }

        public void Set3dView(bool aValue)
        {
            View3d = aValue;
        }

        public void SetVehiclePosition(int aX, int aY, int aHeading, int aSpeed)
        {
            Vehicle = new System.Drawing.Point(aX, aY);
        }

        public void LockMapToVehicle()
        {
            LockedToVehicle = true;
        }

        public void LockMapTo(int aX, int aY)
        {
            LockedToVehicle = false;
            LockedTo = new System.Drawing.Point(aX, aY);
        }

        public void UnlockMap()
        {
            LockedToVehicle = false;
        }

        public void CentreMap()
        {
            LockedTo = Vehicle;
        }

        public void DisplayMapIcon(MapIconType aIcon, int aX, int aY)
        {
            iIcons[aIcon] = new System.Drawing.Point(aX, aY);
        }

        public void RemoveMapIcon(MapIconType aIcon)
        {
            iIcons.Remove(aIcon);
        }

        public IDictionary<MapIconType, System.Drawing.Point> Icons
        {
            get { return iIcons; }
        }

        public void SetDestination(int aX, int aY)
        {
            Destination = new System.Drawing.Point(aX, aY);
        }

        // No route is worked out here, so no route message comes back.
        public void CalculateRoute(bool aShortest)
        {
        }

        public void ClearRoute()
        {
            Destination = null;
        }

        public void StartDriving(int aMaxRotationAngle)
        {
            Driving = true;
        }

        public void ResumeDriving()
        {
            Driving = true;
        }

        public void StopDriving()
        {
            Driving = false;
        }

        public void StartSelectLocationMode()
        {
            StartSelectLocationMode(LockedTo.X, LockedTo.Y);
        }

        public void StartSelectLocationMode(int aX, int aY)
        {
            SelectingLocation = true;
            LockedTo = new System.Drawing.Point(aX, aY);
        }

        public void EndSelectLocationMode()
        {
            SelectingLocation = false;
        }

        public void GetSelectedLocation(ref int aX, ref int aY)
        {
            aX = LockedTo.X;
            aY = LockedTo.Y;
        }

        public int GetDiagnosticCounters(ref int[] aValues)
        {
            return 0;
        }

        public void StartTestHarness()
        {
            TestHarnessRunning = true;
        }

        public void StopTestHarness()
        {
            TestHarnessRunning = false;
        }

        public void OnMouseDown(int aX, int aY)
        {
        }

        public void OnMouseUp(int aX, int aY)
        {
        }

        public void OnMouseMove(int aX, int aY)
        {
        }

        public void OnMapControlMoved()
        {
        }
    }
}
