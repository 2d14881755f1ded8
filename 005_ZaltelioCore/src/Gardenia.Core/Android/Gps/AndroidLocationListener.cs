/*
 * Feeds Android location fixes and NMEA sentences into an InternalGpsReader. The constructor looks
 * up the location service and enables listening at once. Enable does its work in a delegate handed
 * to AndroidAppContext.RunOnUiThread, where it subscribes to the gps provider, to the network
 * provider when alternate providers were requested, and to NMEA output, or removes those
 * subscriptions. Fixes pass an accuracy filter and become ZaltelioLocation values before they
 * reach the reader, while NMEA text passes through unchanged.
 */
using System;

using Android.Locations;
using Android.OS;
using Android.Util;

using Zaltelio.OperatingSystems;
using AndroidLocation = global::Android.Locations.Location;

namespace Zaltelio.Core.Gps
{
	public class AndroidLocationListener : Java.Lang.Object, ILocationListener, GpsStatus.INmeaListener
	{
		private const float KMaxAccuracyMetres = 100;
		
		private InternalGpsReader iObserver;
		private LocationManager iLocationManager;
		private bool iEnabled;
		private bool iUseAlternateProviders;
		
		public AndroidLocationListener(InternalGpsReader aObserver, bool aUseAlternateProviders)
		{
			iObserver = aObserver;
			iUseAlternateProviders = aUseAlternateProviders;
			iLocationManager = (LocationManager)AndroidAppContext.GetSystemService("location");
			
			Enable(true);
		}
		
		public void Enable(bool aEnable)
		{
			AndroidAppContext.RunOnUiThread(new Action(() =>
			{
				// A null manager or an already matching state makes the call a no-op, so repeated
				// Enable(true) never registers twice.
				if (iLocationManager != null && iEnabled != aEnable)
				{
					try
					{
						if (aEnable)
						{
							RequestUpdates("gps");
							
							if (iUseAlternateProviders)
							{
								RequestUpdates("network");
							}
							
							iLocationManager.AddNmeaListener(this);
						}
						else
						{
							iLocationManager.RemoveUpdates(this);
							iLocationManager.RemoveNmeaListener(this);
						}
						
						// This is set only after every call succeeds, so after an exception the
						// state stays unchanged and the next call with the same argument tries
						// again.
						iEnabled = aEnable;
					}
					catch (Exception ex)
					{
						Log.Info("AndroidLocationListener", ex.Message);
						DisposeUtils.DisposeIfNeeded(ex);
						
						if (aEnable)
						{
							iLocationManager.RemoveUpdates(this);
						}
					}
				}
			}));
		}

		void ILocationListener.OnLocationChanged(AndroidLocation aLocation)
		{
			if (aLocation != null)
			{
				// Fixes with an accuracy radius of 100 m or more are dropped: 99.5 m is forwarded
				// and 100 m is not.
				if (aLocation.Accuracy < KMaxAccuracyMetres)
				{
					iObserver.OnLocationReceived(new ZaltelioLocation(AndroidUtils.TimeFromMs(aLocation.Time),
					                                                 aLocation.Latitude,
					                                                 aLocation.Longitude,
					                                                 aLocation.Speed,
					                                                 aLocation.Bearing,
					                                                 aLocation.Accuracy));
				}
				
				aLocation.Dispose();
			}
		}
		
		void ILocationListener.OnProviderEnabled(string provider)
		{
		}

		void ILocationListener.OnProviderDisabled(string provider)
		{
		}

		void ILocationListener.OnStatusChanged(string provider, Availability status, Bundle extras)
		{
		}

		void GpsStatus.INmeaListener.OnNmeaReceived(long timestamp, string nmea)
		{
			iObserver.OnNmeaReceived(nmea);
		}
		
		private void RequestUpdates(string aProvider)
		{
			// The provider's cached fix goes through the normal handler first, which ignores null,
			// so the reader can get a position before any live update arrives.
			AndroidLocation lastLocation = iLocationManager.GetLastKnownLocation(aProvider);
			((ILocationListener)this).OnLocationChanged(lastLocation);
			
			// A zero minimum interval and a zero minimum distance request every update the
			// provider produces.
			iLocationManager.RequestLocationUpdates(aProvider, 0L, 0f, this);
		}
	}
}
